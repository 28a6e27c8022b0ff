/*
 * Runs the 5D export wizard as a Revit external command, or without any dialog when called for a
 * live link. InternalExecute loads the stored export configuration into a new ExportConfiguration
 * and may show WizardDialogBox to edit it. It then either hands off to the advanced settings
 * command, or saves the configuration and runs the export command. The resulting project and
 * library are kept in the two fields, so LiveExecute can return them and the interactive path can
 * pass them to SigmaLiveCommand. Type coding is disabled at the start and re-enabled before the
 * final Succeeded return.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2023.SigmaLive;


using ISigmaProject = Sigma.ISigmaProject;


namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard
{
    [Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
	class WizardCommand : IExternalCommand
	{
		/// <summary>
		/// Set by whichever export path ran; LiveExecute returns it and the interactive path
		/// forwards it.
		/// </summary>
		private ISigmaProject sigmaProject;
		/// <summary>
		/// Filled through the ref argument of CommandExportToSigma.LiveExecute; it is not assigned
		/// on the advanced-settings path.
		/// </summary>
		private ISigmaProject projectLibrary;

		/// <summary>
		/// Entry point for the live link: the dialog is skipped, so the stored configuration is
		/// exported automatically. On Succeeded it copies the library into refLibrary and returns
		/// the project, which can still be null; on any other result refLibrary is left untouched
		/// and null is returned.
		/// </summary>
		public ISigmaProject LiveExecute(ExternalCommandData commandData, ref string message,
			ElementSet elements, ref ISigmaProject refLibrary, string window)
		{
			if (InternalExecute(commandData, ref message, elements, true, window) == Autodesk.Revit.UI.Result.Succeeded)
			{
				refLibrary = this.projectLibrary;
				return this.sigmaProject;
			}
			else
			{
				return null;
			}
		}

		public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			return this.InternalExecute(commandData, ref message, elements, false, "wizard");
		}

		private Autodesk.Revit.UI.Result InternalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, bool liveLink, string window)
		{
			try
			{
				RevitUtilities.DisableTypeCoding(commandData.Application);

				Document doc = commandData.Application.ActiveUIDocument.Document;



				ExportConfiguration.ExportConfiguration config = new ExportConfiguration.ExportConfiguration();

				// ExtensibleStorage takes the id by ref, and the same variable is reused for every
				// later call on this document.
				Guid storageId = Guid.Empty;
				var extStr = SigmaRevitToolsApplication.ExtensibleStorage(ref storageId, doc);

                extStr.LoadConfig(config);

                RevitUtilities.RetrieveProjectParameters(doc);

                var exportConfigurationData = new ExportConfigurationData(doc, SigmaRevitToolsApplication.ExtensibleStorage(ref storageId, doc));

				// Defaults used when liveLink skips the dialog: proceed as if the user had picked
				// the automatic run.
				bool dialogResult = true;
				WizardResult wizardResult = WizardResult.RunAutomatic;

				if (!liveLink)
				{
					WizardDialogBox wizardWindow = new WizardDialogBox(doc, config, RevitUtilities.AllProjectParameters, exportConfigurationData);

					// False when the dialog closes without a page setting DialogResult to true,
					// which skips all export work below.
					dialogResult = wizardWindow.ShowDialog().Value;
					wizardResult = wizardWindow.WizardData.Result;
				}

				if (dialogResult)
				{
					if (wizardResult == WizardResult.OpenAdvancedSettings)
					{
						CommandExportToSigmaSettings commandSettings = new CommandExportToSigmaSettings();
						sigmaProject = commandSettings.LiveExecute(commandData, ref message, elements);
					}
					else
					{
						if (wizardResult == WizardResult.RunAutomatic)
						{
							// The automatic choice discards whatever the dialog changed in config
							// by reloading the stored values.
							SigmaRevitToolsApplication.ExtensibleStorage(ref storageId, doc).LoadConfig(config);
						}

						// Output goes to a fixed file name in the user's temp folder, with
						// UpdateSigmaFile turned off.
						string tempPath = System.IO.Path.GetTempPath();
						config.SigmaFileName = tempPath + "5D Wizard.sit";
						config.UpdateSigmaFile = false;

						RevitUtilities.AddCostReferenceParameters(commandData.Application.Application,
							config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);

						// Saved before exporting, so the temp file name and flags are what the
						// next run loads from storage.
						SigmaRevitToolsApplication.ExtensibleStorage(ref storageId, doc).SaveConfig(config);

						CommandExportToSigma commandExport = new CommandExportToSigma();


						sigmaProject = commandExport.LiveExecute(commandData, ref message, elements, config, wizardResult == WizardResult.Completed, ref this.projectLibrary, window);
						// A null project with a message set is reported as a failure; a null
						// project with no message still counts as success.
						if (sigmaProject == null && !String.IsNullOrEmpty(message))
						{
							return Autodesk.Revit.UI.Result.Failed;
						}
					}



					// Only the interactive command opens the live view; LiveExecute callers get
					// the project back instead.
					if (sigmaProject != null && !liveLink)
					{
						SigmaLiveCommand launchCommand = new SigmaLiveCommand();
						launchCommand.Execute(commandData, ref message, elements, this.sigmaProject, this.projectLibrary);
					}
				}

				RevitUtilities.EnableTypeCoding(commandData.Application);


				return Autodesk.Revit.UI.Result.Succeeded;
			}
			catch (Exception ex)
			{
				// Any exception, including one thrown inside the dialog, is turned into a Result
				// by the shared handler, which receives message by ref.
				return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
			}
		}
	}
}
