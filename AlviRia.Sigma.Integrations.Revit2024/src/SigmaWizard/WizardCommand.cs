/*
 * Runs the 5D wizard as a Revit external command. InternalExecute loads the export configuration
 * kept in the document's extensible storage and shows the wizard dialog when it is not a live run.
 * It then either hands over to the advanced settings command, or saves the configuration and
 * exports through CommandExportToSigma. Execute is the entry point Revit calls and always shows
 * the dialog. LiveExecute skips the dialog and acts as if Automatic had been chosen. The
 * sigmaProject and projectLibrary fields carry the results from InternalExecute back to
 * LiveExecute, so they are only meaningful after InternalExecute has returned.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2024.SigmaLive;
using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2024.SigmaWizard
{
    /// <summary>
    /// Manual transaction mode means Revit does not wrap the command in a transaction, so any model
    /// changes must open their own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class WizardCommand: IExternalCommand
    {
        /// <summary>
        /// Project produced by the export or the advanced settings command; LiveExecute returns it
        /// and SigmaLiveCommand receives it.
        /// </summary>
        private ISigmaProject sigmaProject;
        /// <summary>
        /// Filled only through the ref argument of CommandExportToSigma.LiveExecute, so it keeps
        /// its earlier value when the advanced settings path is taken.
        /// </summary>
        private ISigmaProject projectLibrary;
        public ISigmaProject LiveExecute(ExternalCommandData commandData,
          ref string message, ElementSet elements, ref ISigmaProject refLibrary, string window)
        {
            // A live run skips both the dialog and the SigmaLiveCommand step; any result other
            // than Succeeded gives null, and a Succeeded run can still give null when the export
            // returned no project and set no message.
            if (InternalExecute(commandData, ref message, elements, true, window) ==
                Result.Succeeded)
            {
                refLibrary = projectLibrary;
                return sigmaProject;
            }
            return null;
        }

        public Result Execute(ExternalCommandData commandData,
                ref string message, ElementSet elements)
        {
            // "wizard" is passed through as the window name for the export.
            return InternalExecute(commandData, ref message, elements, false, "wizard");
        }

        private Result InternalExecute(ExternalCommandData commandData,
            ref string message, ElementSet elements, bool liveLink, string window)
        {
            try
            {
                RevitUtilities.DisableTypeCoding(commandData.Application);

                //get active document
                Document doc = commandData.Application.ActiveUIDocument.Document;

                //get config from previous link
                ExportConfiguration.ExportConfiguration config =
                    new ExportConfiguration.ExportConfiguration();

                // The same variable goes by ref to every ExtensibleStorage call below, so a value
                // set by one call is seen by the later ones.
                Guid dataStore = Guid.Empty;
                // Loads the stored settings into config before the dialog or the export sees it.
                SigmaRevitToolsApplication.ExtensibleStorage(ref dataStore, doc).LoadConfig(config);

                //update revit parameters
                RevitUtilities.RetrieveProjectParameters(doc);

                IExportConfigurationData data = new ExportConfigurationData(doc, SigmaRevitToolsApplication.ExtensibleStorage(ref dataStore, doc));

                bool closedOk = true;
                // Defaults to RunAutomatic so a live run behaves like pressing Automatic in the
                // dialog.
                WizardResult result = WizardResult.RunAutomatic;

                if (!liveLink)
                {
                    WizardDialogBox dialog = new WizardDialogBox(doc, config, RevitUtilities.AllProjectParameters, data);
                    // Closing the window without setting DialogResult makes ShowDialog return
                    // false, and then nothing below runs.
                    closedOk = dialog.ShowDialog().Value;
                    result = dialog.WizardData.Result;
                }

                if (closedOk)
                {
                    if (result == WizardResult.OpenAdvancedSettings)
                    {                        
                        var command = new CommandExportToSigmaSettings();
                        sigmaProject = command.LiveExecute(commandData, ref message, elements);
                    }
                    else
                    {
                        // Automatic reloads the stored configuration over config, discarding the
                        // resets made by WizardData and any edits made on the pages, because the
                        // dialog worked on this same object.
                        if(result == WizardResult.RunAutomatic)
                        {
                            SigmaRevitToolsApplication.ExtensibleStorage(ref dataStore, doc).LoadConfig(config);
                        }
                        
                        string tempPath = System.IO.Path.GetTempPath();

                        // GetTempPath ends with a directory separator, so plain concatenation
                        // places the file directly in the temp folder.
                        config.SigmaFileName = tempPath + "5D Wizard.sit";
                        config.UpdateSigmaFile = false;

                        //setup and save configuration
                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);
                        // Saved before exporting so that the next run's LoadConfig starts from
                        // these settings.
                        SigmaRevitToolsApplication.ExtensibleStorage(ref dataStore, doc).SaveConfig(config);

                        CommandExportToSigma command = new CommandExportToSigma();
                        sigmaProject = command.LiveExecute(commandData, ref message, elements, config,
                                                           result == WizardResult.Completed, ref projectLibrary,
                                                           window);

                        // A null project counts as a failure only when a message explains it; a
                        // null project with no message falls through to Succeeded.
                        if (null == sigmaProject && !String.IsNullOrEmpty(message))
                            return Result.Failed;
                    }

                    //live the project
                    if (sigmaProject != null && !liveLink)
                    {
                        var command = new SigmaLiveCommand();
                        command.Execute(commandData, ref message, elements, sigmaProject, projectLibrary);
                    }
                }

                RevitUtilities.EnableTypeCoding(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // Every exception is passed to the shared handler, which decides the result and
                // fills message.
                return RevitUtilities.ExternalCommandExceptionHandler(e, ref message);
            }
        }
    }
}
