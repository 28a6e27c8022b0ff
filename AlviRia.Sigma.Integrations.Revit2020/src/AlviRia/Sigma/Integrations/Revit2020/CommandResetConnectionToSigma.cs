/*
 * Disconnects the Revit session from Sigma and hides the reset connection panel. Both steps run
 * inside a Revit transaction that is committed on success and rolled back on error.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    [TransactionAttribute(TransactionMode.Manual), RegenerationAttribute(RegenerationOption.Manual)]
    class CommandResetConnectionToSigma : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                Transaction trans = new Transaction(commandData.Application.ActiveUIDocument.Document, "Reset connection to Sigma");
                trans.Start();

                try
                {
                    // The disconnect runs before the panel is hidden. If it throws, the panel is
                    // left as it was and the transaction is rolled back.
                    SigmaRevitToolsApplication.DisconnectFromSigma();
                    SigmaRevitToolsApplication.ToggleResetConnectionPanel(false);
                    trans.Commit();
                }
                catch (Exception)
                {
                    trans.RollBack();
                    throw;
                }

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user in a message box rather than returned through
                // message, and the command reports Failed.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return Autodesk.Revit.UI.Result.Failed;
            }
        }

    }
}
