using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties;

/// <summary>
/// Manual transaction mode lets the command open its own transaction for the view change.
/// </summary>
[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
[Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
internal class IsolateElementsCommand : IExternalCommand
{
    #region IExternalCommand Members

    /// <summary>
    /// Temporarily isolates the selected elements
    /// in the active view.
    /// </summary>
    /// <param name="commandData">Command data.</param>
    /// <param name="message">Error message to display to the user.</param>
    /// <param name="elements">Element set.</param>
    /// <returns>Result (succeeded or failed).</returns>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // References to Revit Application and Active Document.
        var app = commandData.Application;
        var doc = app.ActiveUIDocument.Document;
        var view = doc.ActiveView;

        // Acts on the current UI selection; the elements argument is not read.
        var elementIds = app.ActiveUIDocument.Selection.GetElementIds();
        // An empty selection skips the transaction entirely and still returns Succeeded rather
        // than failing.
        if (elementIds.Count > 0)
        {
            using (var transaction = new Transaction(doc, "IsolateSelection"))
            {
                transaction.Start();
                // Temporary isolation changes view state and so must happen between Start and
                // Commit.
                view.IsolateElementsTemporary(elementIds);
                
                transaction.Commit();
            }
        }

        return Result.Succeeded;
    }

    #endregion // IExternalCommand Members
}
