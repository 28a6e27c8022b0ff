/*
 * Runs the export wizard as a Revit external command, either with its dialog (Execute) or silently
 * for a live session (liveExecute). Both paths go through internalExecute. It loads the export
 * configuration from the document's extensible storage and shows the wizard unless running live.
 * It then either hands off to the advanced settings command or saves the configuration and exports
 * through CommandExportToSigma. Type coding is switched off for the whole run and switched back on
 * by every exit, including the failure and exception paths.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2019.SigmaWizard
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction around this command, so any model
    /// changes made during the export manage their own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class WizardCommand : IExternalCommand
    {
        /// <summary>
        /// Set by internalExecute and read by liveExecute after it returns; both fields keep their
        /// values on this instance between calls.
        /// </summary>
        private ISigmaProject sigmaProject = null;
        private ISigmaProject projectLibrary = null;

        /// <summary>
        /// Allows to export model to Sigma over an existing Sigma session.
        /// </summary>
        /// <param name="refLibrary">Session library</param>
        public ISigmaProject liveExecute(ExternalCommandData commandData, ref string message, ElementSet elements,
                                        ref ISigmaProject refLibrary, string window)
        {
            Result result = internalExecute(commandData, ref message, elements, true, window);
            if (result == Result.Succeeded)
            {
                refLibrary = projectLibrary;
                return sigmaProject;
            }
            else return null;
        }

        /// <summary>
        /// Revit's entry point; it always shows the wizard and names the window "wizard".
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return internalExecute(commandData, ref message, elements, false, "wizard");
        }

        /// <summary>
        /// When liveLink is true the dialog is skipped and dialogResult stays true, so the export
        /// branch always runs.
        /// </summary>
        private Result internalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, 
                                        bool liveLink, string window)
        {
            try
            {
                //because Revit 2019 introduced TypeCoding management that kinda makes
                //keynotes inaccessible, we'll have to disable TypeCoding during
                //the export operation
                //EnableTypeCoding will be called at the end, also when the operation fails
                RevitUtilities.DisableTypeCoding(commandData.Application);

                Document doc = commandData.Application.ActiveUIDocument.Document;
                ExportConfiguration.ExportConfiguration config = new ExportConfiguration.ExportConfiguration();
                Guid schemaGuid = Guid.Empty;
                // The same schemaGuid variable is passed by ref to every ExtensibleStorage call,
                // so any value one call sets carries over to the later ones.
                SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).LoadConfig(config);
                RevitUtilities.RetrieveProjectParameters(doc);

                var exportData = new ExportConfigurationData(doc, SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc));

                //when liveLink - no window should appear - Run automatic
                bool dialogResult = true;
                WizardResult wizardResult = WizardResult.RunAutomatic;

                if (!liveLink)
                {
                    // The dialog's WizardData constructor clears output fields on this same config
                    // object, and the wizard pages edit it directly.
                    WizardDialogBox wdb = new WizardDialogBox(doc.PathName, config, RevitUtilities.AllProjectParameters, exportData);
                    dialogResult = wdb.ShowDialog().Value;
                    wizardResult = wdb.WizardData.Result;
                }

                if (dialogResult)
                {
                    // Advanced settings skip the temp-file setup and the save below; the settings
                    // command produces the project on its own.
                    if (wizardResult == WizardResult.OpenAdvancedSettings)
                    {
                        CommandExportToSigmaSettings cmdOpenConfig = new CommandExportToSigmaSettings();
                        sigmaProject = cmdOpenConfig.liveExecute(commandData, ref message, elements);
                    }
                    else
                    {
                        if (wizardResult == WizardResult.RunAutomatic)
                        {
                            // Reloading from storage discards edits the wizard made to config.
                            // This includes the fields the WizardData constructor cleared, so only
                            // the Completed result exports the wizard's own choices.
                            SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).LoadConfig(config);
                        }

                        //setup default Sigma set name
                        string tempPath = System.IO.Path.GetTempPath();
                        // GetTempPath ends in a separator, so a temp folder of C:\Temp\ gives
                        // C:\Temp\5D Wizard.sit.
                        config.SigmaFileName = tempPath + @"5D Wizard.sit";
                        config.UpdateSigmaFile = false;

                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, config.ObjectTypeCostReferenceParameter,
                                                                    config.ElementCostReferenceParameter);

                        // The temp file name and UpdateSigmaFile = false are written back into the
                        // document's stored configuration before the export runs.
                        SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).SaveConfig(config);

                        CommandExportToSigma cmd = new CommandExportToSigma();
                        // The fifth argument is true only for WizardResult.Completed.
                        sigmaProject = cmd.liveExecute(commandData, ref message, elements, config, (wizardResult == WizardResult.Completed), 
                                                        ref projectLibrary, window);

                        //if project wasn't open - means there's a problem
                        if (sigmaProject == null && !string.IsNullOrEmpty(message))
                        {
                            RevitUtilities.EnableTypeCoding(commandData.Application);
                            return Result.Failed;
                        }
                    }

                    //rerun live link
                    if (sigmaProject != null && !liveLink)
                    {
                        SigmaLive.SigmaLiveCommand cmd = new SigmaLive.SigmaLiveCommand();

                        cmd.Execute(commandData, ref message, elements, sigmaProject, projectLibrary);
                    }
                }

                // Reached only when no exception was thrown; the catch path re-enables type
                // coding itself.
                RevitUtilities.EnableTypeCoding(commandData.Application);

                return Result.Succeeded;

            }
            catch (Exception ex)
            {
                RevitUtilities.EnableTypeCoding(commandData.Application);
                // The handler's Result and the message it sets are what Revit receives from this
                // command.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }


    }
}
