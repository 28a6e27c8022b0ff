/*
 * Runs the wizard export as a Revit external command (`Execute`) or, for live linking, as a helper
 * (`liveExecute`). Both paths go through `internalExecute`. It loads the saved export
 * configuration from the document's extensible storage and shows `WizardDialogBox` unless
 * live-linked. It then acts on the `WizardResult` the dialog leaves in `WizardData`. Advanced
 * settings are handed to `CommandExportToSigmaSettings`. Any other choice saves the configuration
 * with a temp output file and exports it through `CommandExportToSigma`. In dialog mode, a project
 * produced by the export is passed on to `SigmaLiveCommand`.
 */
#region Namespaces
using System;
using System.IO;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using AlviRia.Sigma.Integrations.Revit2022.SigmaLive;
using Sigma;
using SigmaModel;
using AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration;
#endregion

namespace AlviRia.Sigma.Integrations.Revit2022.SigmaWizard
{
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    internal class WizardCommand : IExternalCommand
    {
        /// <summary>
        /// Set by `internalExecute` and read back by `liveExecute` after it returns, so both fields
        /// carry the result of the most recent run on this instance.
        /// </summary>
        private ISigmaProject sigmaProject = null;
        private ISigmaProject projectLibrary = null;

        /// <summary>
        /// Skips the dialog, so the run behaves as `RunAutomatic`. On success `refLibrary` receives
        /// the library and the project is returned. The project can still be null when the export
        /// produced none without writing a message.
        /// </summary>
        public ISigmaProject liveExecute(ExternalCommandData commandData, ref string message,
          ElementSet elements, ref ISigmaProject refLibrary, string window)
        {
            if (internalExecute(commandData, ref message, elements, true, window) == Result.Succeeded)
            {
                refLibrary = projectLibrary;
                return sigmaProject;
            }
            else
                return null;
        }

        /// <summary>
        /// Revit entry point: the dialog is shown, and "wizard" is passed on as the window argument
        /// to the export.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return internalExecute(commandData, ref message, elements, false, "wizard");
        }

        /// <summary>
        /// Type coding is disabled for the whole run and re-enabled before the method returns,
        /// whether the run succeeds, fails or throws.
        /// </summary>
        private Result internalExecute(ExternalCommandData commandData, ref string message,
            ElementSet elements, bool liveLink, string window)
        {
            try
            {
                RevitUtilities.DisableTypeCoding(commandData.Application);

                Document doc = commandData.Application.ActiveUIDocument.Document;
               
                ExportConfiguration.ExportConfiguration config = new ExportConfiguration.ExportConfiguration();
                // The same local is passed by ref to every `ExtensibleStorage` call below, so any
                // value left in it by one call is seen by the next.
                Guid schemaGuid = Guid.Empty;

                // Fills `config` from storage before the dialog is built, so the wizard pages
                // start from the saved settings.
                SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).LoadConfig(config);
                RevitUtilities.RetrieveProjectParameters(doc);
                
                ExportConfigurationData data = new ExportConfigurationData(doc, SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc));

                bool dialogResult = true;
                // These defaults hold in live-link mode, where no dialog runs: proceed, with an
                // automatic run.
                WizardResult result = WizardResult.RunAutomatic;
                if (!liveLink)
                {
                    WizardDialogBox wizard = new WizardDialogBox(doc, config, RevitUtilities.AllProjectParameters, data);

                    dialogResult = wizard.ShowDialog().Value;
                    result = wizard.WizardData.Result;
                }
                
                if (dialogResult)
                {
                    // This branch does not assign `projectLibrary`, so it keeps whatever an
                    // earlier run on this instance left there.
                    if (result == WizardResult.OpenAdvancedSettings)
                    {
                        CommandExportToSigmaSettings exportCommand = new CommandExportToSigmaSettings();
                        sigmaProject = exportCommand.liveExecute(commandData, ref message, elements);
                    }
                    else
                    {
                        // automatic run - retrieve just saved settings (not project)
                        if (result == WizardResult.RunAutomatic)
                        {
                            // The wizard pages may have changed `config` in memory. An automatic
                            // run discards those edits by reloading what storage holds.
                            SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).LoadConfig(config);
                        }

                        string tempPath = System.IO.Path.GetTempPath();
                        // `GetTempPath` ends with a directory separator, so plain concatenation
                        // yields a file directly inside the temp folder.
                        config.SigmaFileName = tempPath + @"5D Wizard.sit";
                        config.UpdateSigmaFile = false;

                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application,
                            config.ObjectTypeCostReferenceParameter,
                            config.ElementCostReferenceParameter);

                        // The settings, including the temp file name, are written back to storage
                        // before the export reads them.
                        SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).SaveConfig(config);
                        CommandExportToSigma exportCommand = new CommandExportToSigma();
                        // The flag is true only when the user finished the wizard pages
                        // (`Completed`), not for automatic or live-link runs.
                        sigmaProject = exportCommand.liveExecute(commandData, ref message,
                            elements, config, (result == WizardResult.Completed),
                            ref projectLibrary, window);

                        // Failure needs both a null project and a message. A null project with an
                        // empty message falls through and reports `Succeeded`.
                        if (sigmaProject == null && !String.IsNullOrEmpty(message))
                        {
                            RevitUtilities.EnableTypeCoding(commandData.Application);
                            return Result.Failed;
                        }  

                    }

                    // In live-link mode the caller gets the project through `liveExecute` instead
                    // of starting `SigmaLiveCommand` here.
                    if (sigmaProject != null && !liveLink)
                    {
                        SigmaLiveCommand slc = new SigmaLiveCommand();
                        slc.Execute(commandData, ref message, elements, sigmaProject, projectLibrary);
                    }
                }

                RevitUtilities.EnableTypeCoding(commandData.Application);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                RevitUtilities.EnableTypeCoding(commandData.Application);
                // The handler decides the returned `Result` and may set `message`.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }            
        }
    }
}
