/*
 * Starts the 5D wizard from Revit, either as a standalone command or as a live call that gets the
 * Sigma project back. InternalExecute loads the stored export configuration, shows WizardDialogBox
 * only when not live, and then acts on the wizard result. It either hands off to
 * CommandExportToSigmaSettings or exports to a temporary .sit file through CommandExportToSigma.
 * Results pass between the two entry points through the sigmaProject and projectLibrary fields. A
 * standalone run then opens SigmaLive on the exported project.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// With manual transaction and regeneration modes, Revit neither opens a transaction nor
    /// regenerates the model for this command, so the called commands must handle both.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class WizardCommand : IExternalCommand
    {
        #region Properties

        /// <summary>
        /// Set by InternalExecute on both export paths, and returned by LiveExecute only when the
        /// run succeeds.
        /// </summary>
        private global::Sigma.ISigmaProject sigmaProject;
        /// <summary>
        /// Filled through the ref argument of CommandExportToSigma.LiveExecute; the
        /// advanced-settings path leaves it as it was.
        /// </summary>
        private global::Sigma.ISigmaProject projectLibrary;

        #endregion Properties

        #region Methods
        /// <summary>
        /// Runs with liveLink true, so no dialog is shown and the automatic export runs; on any
        /// result other than Succeeded, including a caught exception, it returns null and leaves
        /// refLibrary untouched.
        /// </summary>
        public global::Sigma.ISigmaProject LiveExecute(ExternalCommandData commandData, ref string message, ElementSet elements, ref global::Sigma.ISigmaProject refLibrary, string window)
        {
            var result = InternalExecute(commandData, ref message, elements, true, window); 
            if (result == Result.Succeeded)
            {
                refLibrary = projectLibrary;
                return sigmaProject;
            }

            return null;
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Revit's entry point: runs the interactive wizard with the fixed window name "wizard"
            // and returns only the Result.
            return InternalExecute(commandData, ref message, elements, false, "wizard");
        }

        private Result InternalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, bool liveLink, string window)
        {
            try
            {
                // Type coding is turned back on only on the normal return paths below. An exception goes
                // to the handler without re-enabling it.
                RevitUtilities.DisableTypeCoding(commandData.Application);
                var doc = commandData.Application.ActiveUIDocument.Document;

                var config = new ExportConfiguration.ExportConfiguration();
                // The same id variable is passed by ref to every ExtensibleStorage call, so each
                // call sees whatever the previous one left in it.
                var id = Guid.Empty; 
                SigmaRevitToolsApplication.ExtensibleStorage(ref id, doc).LoadConfig(config);

                RevitUtilities.RetrieveProjectParameters(doc);

                var exportConfigurationData = new ExportConfigurationData(doc, SigmaRevitToolsApplication.ExtensibleStorage(ref id, doc)); 

                var dialogResult = true;
                var wizardResult = WizardResult.RunAutomatic;
                if (liveLink == false)
                {
                    var window1 = new WizardDialogBox(doc, config, RevitUtilities.AllProjectParameters, exportConfigurationData);
                    // ShowDialog returns a nullable bool, so both null and false count as a
                    // cancel; a cancel skips all export but still ends with Succeeded.
                    dialogResult = window1.ShowDialog() == true;
                    wizardResult = window1.WizardData.Result;
                }

                if (dialogResult == true)
                {
                    if (wizardResult == WizardResult.OpenAdvancedSettings)
                    {
                        var commandExportToSigmaSettings = new CommandExportToSigmaSettings();
                        sigmaProject = commandExportToSigmaSettings.LiveExecute(commandData, ref message, elements);
                    }
                    else
                    {
                        if (wizardResult == WizardResult.RunAutomatic)
                        {
                            // Reloading from storage replaces whatever the wizard pages and the
                            // WizardData constructor changed in config; other results, such as
                            // Completed, keep those edits.
                            SigmaRevitToolsApplication.ExtensibleStorage(ref id, doc).LoadConfig(config);
                        }
                        var folder = System.IO.Path.GetTempPath();

                        // GetTempPath ends with a directory separator, so plain concatenation
                        // works, for example C:\Temp\ becomes C:\Temp\5D Wizard.sit.
                        config.SigmaFileName = folder + "5D Wizard.sit"; 
                        config.UpdateSigmaFile = false;

                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);

                        // Saved after the file name is set, so the stored configuration carries
                        // the temporary file path and UpdateSigmaFile false.
                        SigmaRevitToolsApplication.ExtensibleStorage(ref id, doc).SaveConfig(config);

                        var commandExportToSigma = new CommandExportToSigma();
                        sigmaProject = commandExportToSigma.LiveExecute(commandData, ref message, elements, config, wizardResult == WizardResult.Completed, ref projectLibrary, window);
                        // A null project with an empty message is not treated as a failure and
                        // falls through to Succeeded.
                        if (sigmaProject == null && !string.IsNullOrEmpty(message))
                        {
                            RevitUtilities.EnableTypeCoding(commandData.Application);
                            return Result.Failed;
                        }
                    }

                    // Only a standalone run opens SigmaLive; live callers get the project back
                    // from LiveExecute instead.
                    if (sigmaProject != null && liveLink == false)
                    {
                        var cmd = new SigmaLive.SigmaLiveCommand();
                        cmd.Execute(commandData, ref message, elements, sigmaProject, projectLibrary);
                    }
                }
                RevitUtilities.EnableTypeCoding(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception x)
            {
                return RevitUtilities.ExternalCommandExceptionHandler(x, ref message);
            }
        }

        #endregion Methods
    }
}
