using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties;

/// <summary>
/// Manual transaction mode is required because the command opens its own transaction to change view
/// state.
/// </summary>
[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
[Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
internal class HideElementsCommand : IExternalCommand
{
    #region IExternalCommand Members

    /// <summary>
    /// Temporarily hides the selected elements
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

        // Uses the current UI selection, not the elements argument, which is left unused.
        var elementIds = app.ActiveUIDocument.Selection.GetElementIds();
        // With nothing selected no transaction is opened and the command still reports success.
        if (elementIds.Count > 0)
        {
            using (var transaction = new Transaction(doc,"HideSelection"))
            {
                transaction.Start();
                // Temporary hiding modifies the view, so it has to run inside the started
                // transaction.
                view.HideElementsTemporary(elementIds);
                transaction.Commit();
            }
        }

        return Result.Succeeded;
    }

    #endregion // IExternalCommand Members
}
