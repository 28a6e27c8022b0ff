/*
 * Runs in its own transaction, as the manual transaction mode requires, and turns off the
 * temporary hide/isolate mode of the active view.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties;

/// <summary>
/// Ends the temporary hiding or isolating of HideElementsCommand and IsolateElementsCommand in the
/// active view.
/// </summary>
[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
[Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
internal class ResetElementsCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var doc = commandData.Application.ActiveUIDocument.Document;
        using (var transaction = new Transaction(doc, "ResetView"))
        {
            transaction.Start();
            // Only the active view is affected; a temporary mode in any other view stays as it is.
            doc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
            transaction.Commit();
        }

        return Result.Succeeded;
    }
}
