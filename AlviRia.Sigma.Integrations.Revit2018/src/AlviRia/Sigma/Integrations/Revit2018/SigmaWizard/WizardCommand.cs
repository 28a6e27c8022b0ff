/*
 * Runs the export wizard as a Revit external command. It turns type coding off, loads the export
 * configuration stored in the document, and in normal use shows the wizard dialog. It then either
 * hands off to the advanced settings command, or exports to a temporary Sigma file and starts the
 * live link. Both entry points go through internalExecute: Execute shows the dialog, while
 * liveExecute skips it and runs as an automatic export. The project and library produced are kept
 * in the sigmaProject and projectLibrary fields, which liveExecute hands back to its caller after
 * a successful run.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2018.SigmaLive;

namespace AlviRia.Sigma.Integrations.Revit2018.SigmaWizard
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class WizardCommand : IExternalCommand
    {
        /// <summary>
        /// Set by internalExecute only when an advanced-settings run or an export runs; liveExecute
        /// returns whatever it holds after a successful run.
        /// </summary>
        private global::Sigma.ISigmaProject sigmaProject = null;
        public global::Sigma.ISigmaProject liveExecute(ExternalCommandData commandData, ref string message, ElementSet elements, ref global::Sigma.ISigmaProject refLibrary, string window)
        {
            // Passing liveLink true skips the dialog, so the run behaves as if the user accepted
            // and chose RunAutomatic; on failure refLibrary is left untouched and null is
            // returned.
            if (internalExecute(commandData, ref message, elements, true, window) == Result.Succeeded)
            {
                refLibrary = projectLibrary;
                return sigmaProject;
            }
            return null;
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The ribbon entry point always shows the dialog and passes "wizard" as the window
            // name to the exporter.
            return internalExecute(commandData, ref message, elements, false, "wizard");
        }

        /// <summary>
        /// Filled by reference from CommandExportToSigma.liveExecute and then passed to
        /// SigmaLiveCommand or returned through liveExecute.
        /// </summary>
        private global::Sigma.ISigmaProject projectLibrary = null;

        private Result internalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, bool liveLink, string window)
        {
            try
            {
                RevitUtilities.DisableTypeCoding(commandData.Application);

                Document doc = commandData.Application.ActiveUIDocument.Document;
                ExportConfiguration.ExportConfiguration exportConfiguration = new ExportConfiguration.ExportConfiguration();
                Guid schemaGuid = new Guid();
                // The same schemaGuid variable is passed by reference to every ExtensibleStorage
                // call in this method, so later calls receive whatever earlier ones left in it.
                SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).LoadConfig(exportConfiguration);

                RevitUtilities.RetrieveProjectParameters(doc);
                ExportConfigurationData exportConfigurationData = new ExportConfigurationData(doc, SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc));
                // Defaults used in live-link mode, where no dialog runs.
                bool dialogResult = true;
                WizardResult wizardResult = WizardResult.RunAutomatic;
                if (!liveLink)
                {
                    WizardDialogBox dlg = new WizardDialogBox(doc.PathName, exportConfiguration, RevitUtilities.AllProjectParameters, exportConfigurationData);
                    // Cancelling the dialog gives false, which skips all export work but still
                    // re-enables type coding and returns Succeeded.
                    dialogResult = (bool)dlg.ShowDialog();
                    wizardResult = dlg.WizardData.Result;
                }

                if (dialogResult)
                {
                    if (wizardResult == WizardResult.OpenAdvancedSettings)
                    {
                        CommandExportToSigmaSettings cmdExportToSigma = new CommandExportToSigmaSettings();
                        sigmaProject = cmdExportToSigma.liveExecute(commandData, ref message, elements);
                    }
                    else
                    {
                        if (wizardResult == WizardResult.RunAutomatic)
                        {
                            // An automatic run reloads the stored settings into the same
                            // configuration object before the export path below.
                            SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).LoadConfig(exportConfiguration);
                        }
                        string tempFolder = Path.GetTempPath();
                        // Every wizard export writes to one fixed file in the user's temp folder,
                        // such as "...\Temp\5D Wizard.sit", and never updates an existing Sigma
                        // file.
                        exportConfiguration.SigmaFileName = tempFolder + "5D Wizard.sit";
                        exportConfiguration.UpdateSigmaFile = false;

                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, exportConfiguration.ObjectTypeCostReferenceParameter, exportConfiguration.ElementCostReferenceParameter);

                        // Saves the configuration back into the document before exporting.
                        SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).SaveConfig(exportConfiguration);

                        CommandExportToSigma cmdExportToSigma = new CommandExportToSigma();
                        sigmaProject = cmdExportToSigma.liveExecute(commandData, ref message, elements, exportConfiguration, wizardResult == WizardResult.Completed, ref projectLibrary, window);
                        // Only a null project together with a non-empty message counts as failure;
                        // a null project with no message falls through and returns Succeeded
                        // without starting the live link.
                        if (sigmaProject == null && !string.IsNullOrEmpty(message))
                        {
                            RevitUtilities.EnableTypeCoding(commandData.Application);
                            return Result.Failed;
                        }
                    }

                    // Run Live Link
                    if (sigmaProject != null && !liveLink)
                    {
                        SigmaLiveCommand cmdSigmaLive = new SigmaLiveCommand();
                        cmdSigmaLive.Execute(commandData, ref message, elements, sigmaProject, projectLibrary);
                    }
                }

                RevitUtilities.EnableTypeCoding(commandData.Application);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any exception is turned into a Result, with its text written to message by the
                // handler.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }
    }
}
