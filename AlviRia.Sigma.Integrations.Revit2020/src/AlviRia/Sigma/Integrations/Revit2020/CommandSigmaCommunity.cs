/*
 * Opens the community page by starting a process with a fixed address. The command runs in
 * read-only transaction mode because it never changes the document.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using System.Diagnostics;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    [TransactionAttribute(TransactionMode.ReadOnly), RegenerationAttribute(RegenerationOption.Manual)]
    class CommandSigmaCommunity : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("http://vendorportal.example/redirect/?action=community");
                Process.Start(startInfo);
                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any failure to start the process is shown in a message box and reported as
                // Failed, so Revit gets no message text.
                MessageBox.Show(ex.Message);
                return Autodesk.Revit.UI.Result.Failed;
            }
        }

    }
}
