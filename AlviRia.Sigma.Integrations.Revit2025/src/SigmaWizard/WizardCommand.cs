/*
 * Runs the export wizard as a Revit external command, either interactively through Execute, which
 * shows WizardDialogBox, or for a live link through LiveExecute, which skips the dialog and runs
 * the automatic path. InternalExecute loads the configuration from extensible storage and collects
 * the project parameters. Depending on the wizard result, it either hands off to the advanced
 * settings command, or points the Sigma file at a temp path, adds cost reference parameters, saves
 * the configuration and runs the export. The exported project and library are kept in the two
 * fields so LiveExecute can return them. Type coding stays disabled for the whole run.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2025.SigmaWizard
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    class WizardCommand : IExternalCommand
    {
        /// <summary>
        /// Set by InternalExecute and returned by LiveExecute; stays null when the dialog is not
        /// confirmed or the export yields no project.
        /// </summary>
        global::Sigma.ISigmaProject sigmaProject = null;
        global::Sigma.ISigmaProject projectLibrary = null;

        #region IExternalCommand implementation
        /// <summary>
        /// Returns null and leaves refLibrary untouched unless InternalExecute succeeds. A success
        /// can still return null when the export gives no project and no message.
        /// </summary>
        public global::Sigma.ISigmaProject LiveExecute(ExternalCommandData commandData, ref string message, ElementSet elements, ref global::Sigma.ISigmaProject refLibrary, string window)
        {
            Result r = InternalExecute(commandData, ref message, elements, true, window);
            if (r == Result.Succeeded)
            {
                refLibrary = projectLibrary;
                return sigmaProject;
            }

            return null;
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return InternalExecute(commandData, ref message, elements, false, "wizard");
        }

        private Result InternalExecute(ExternalCommandData commandData, ref string message,
            ElementSet elements, bool liveLink, string window)
        {
            try
            {
                // Type coding is re-enabled in the finally block, whatever the outcome.
                RevitUtilities.DisableTypeCoding(commandData.Application);
                Document doc = commandData.Application.ActiveUIDocument.Document;
                ExportConfiguration.ExportConfiguration config = new ExportConfiguration.ExportConfiguration();
                Guid configGuid = Guid.Empty;

                #region Determine config file path and name and setup config data (also reads config)
                // configGuid is passed by ref here and to every later ExtensibleStorage call, so
                // all of them share the same value.
                IExtensibleStorage storage = SigmaRevitToolsApplication.ExtensibleStorage(ref configGuid, doc);
                storage.LoadConfig(config);
                #endregion

                // collect all project parameters in the Revit Project
                RevitUtilities.RetrieveProjectParameters(doc);

                #region Create the wizard data

                ExportConfigurationData data = new ExportConfigurationData(doc, SigmaRevitToolsApplication.ExtensibleStorage(ref configGuid, doc));

                // With a live link no dialog is shown, so these defaults send the run straight to
                // the automatic export.
                bool? result = true;
                WizardResult wr = WizardResult.RunAutomatic;
                if (!liveLink)
                {
                    WizardDialogBox wizardDialog = new WizardDialogBox(doc, config, RevitUtilities.AllProjectParameters, data);
                    result = wizardDialog.ShowDialog();
                    wr = wizardDialog.WizardData.Result;
                }
                #endregion

                // ShowDialog returns bool?, and only an explicit true continues; any other outcome
                // skips to Succeeded with no export.
                if (result.Value == true)
                {
                    // The settings command performs its own export here, so projectLibrary is not
                    // set on this branch.
                    if (wr == WizardResult.OpenAdvancedSettings)
                    {
                        CommandExportToSigmaSettings c = new CommandExportToSigmaSettings();
                        sigmaProject = c.LiveExecute(commandData, ref message, elements);
                    }
                    else
                    {

                        // RunAutomatic reloads the stored configuration, discarding edits made by
                        // the dialog. Completed and Undefined keep the edited configuration.
                        if (wr == WizardResult.RunAutomatic)
                        {
                            // Load the configuration saved in the extensible storage
                            SigmaRevitToolsApplication.ExtensibleStorage(ref configGuid, doc).LoadConfig(config);
                        }

                        string tempPath = System.IO.Path.GetTempPath();
                        // GetTempPath ends with a separator, so for example a temp folder
                        // "C:\Temp\" gives "C:\Temp\5D Wizard.sit".
                        config.SigmaFileName = $"{tempPath}5D Wizard.sit";
                        config.UpdateSigmaFile = false;

                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application,
                            config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);

                        // Saved after the file name override, so the stored configuration keeps
                        // the temp file name.
                        SigmaRevitToolsApplication.ExtensibleStorage(ref configGuid, doc).SaveConfig(config);

                        CommandExportToSigma cmd = new CommandExportToSigma();
                        sigmaProject = cmd.LiveExecute(commandData, ref message, elements, config,
                        wr == WizardResult.Completed, ref projectLibrary, window);
                        // A null project with an empty message is not treated as a failure.
                        if ((sigmaProject == null) && !string.IsNullOrEmpty(message))
                        {
                            return Result.Failed;
                        }
                    }

                    // Only the interactive path passes the project on; a live-link caller gets it
                    // as the return value instead.
                    if ((sigmaProject != null) && (!liveLink))
                    {
                        SigmaLive.SigmaLiveCommand cmd = new SigmaLive.SigmaLiveCommand();
                        cmd.Execute(commandData, ref message, elements, sigmaProject, projectLibrary);
                    }
                }
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // The handler turns the exception into a Result and may fill message.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
            finally
            {
                RevitUtilities.EnableTypeCoding(commandData.Application);
            }
        }

        #endregion

    }
}
