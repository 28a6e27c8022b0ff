/*
 * Runs the export wizard as a Revit command, either with the wizard dialog (Execute) or without it
 * (liveExecute), which also hands back the produced project and its library. internalExecute turns
 * type coding off, loads the export configuration from the document's extensible storage and, only
 * in dialog mode, lets the user choose how to continue. It then either opens the advanced settings
 * command or saves a configuration aimed at a temporary .sit file and runs the export. In dialog
 * mode a produced project is opened through SigmaLiveCommand. Type coding is switched back on
 * before each return.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System;
using System.IO;
using Sigma;
using AlviRia.Sigma.Integrations.Revit2026.SigmaLive;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	internal class WizardCommand : IExternalCommand
	{
		/// <summary>
		/// Set by internalExecute and read back by liveExecute; both keep their values between
		/// calls on the same instance.
		/// </summary>
		private ISigmaProject sigmaProject = null;
		private ISigmaProject projectLibrary = null;

		/// <summary>
		/// Runs with liveLink true, so no dialog is shown and wizardResult stays RunAutomatic.
		/// refLibrary is written only on Succeeded, and the project can still be null then, because
		/// an export that returns null with an empty message also ends in Succeeded.
		/// </summary>
		public ISigmaProject liveExecute(ExternalCommandData commandData, ref string message, ElementSet elements, ref ISigmaProject refLibrary, string window)
		{
			Result result = this.internalExecute(commandData, ref message, elements, true, window);
			if (result == Result.Succeeded)
			{
				refLibrary = projectLibrary;
				
				return sigmaProject;
			}
			return null;
		}

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			return this.internalExecute(commandData, ref message, elements, false,"wizard");
		}

		private Result internalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, bool liveLink, string window)
		{
			try
			{
				RevitUtilities.DisableTypeCoding(commandData.Application);
				Autodesk.Revit.DB.Document document = commandData.Application.ActiveUIDocument.Document;

				#region Configuration loading

				ExportConfiguration.ExportConfiguration config = new ExportConfiguration.ExportConfiguration();

				Guid _guid = Guid.Empty;
				// _guid is passed by reference to every ExtensibleStorage call, so all later calls
				// use the same value.
				SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document).LoadConfig(config);

				RevitUtilities.RetrieveProjectParameters(document);

				ExportConfigurationData model = new ExportConfigurationData(document, SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document));

				#endregion

				bool result = true;
				// The default used when no dialog is shown, so the live path always exports with
				// the stored configuration.
				WizardResult wizardResult = WizardResult.RunAutomatic;

				if (!liveLink)
				{
					// Setup the wizard dialog box
					WizardDialogBox wizardDialogBox = new WizardDialogBox(document, config, RevitUtilities.AllProjectParameters, model);

					// Display, and wait...

					result = (bool)wizardDialogBox.ShowDialog();
					wizardResult = wizardDialogBox.WizardData.Result;
				}

				// When the dialog is cancelled, nothing runs, and the command still returns
				// Succeeded.
				if (result)
				{
					if (wizardResult == WizardResult.OpenAdvancedSettings)
					{
						CommandExportToSigmaSettings CommandExportToSigmaSettings = new CommandExportToSigmaSettings();

						sigmaProject = CommandExportToSigmaSettings.liveExecute(commandData, ref message, elements);
					}
					else
					{
						// Reloading from storage overwrites every change the wizard pages made to
						// config in memory.
						if (wizardResult == WizardResult.RunAutomatic)
						{
							// Remove all custom filtering.
							// The reason is we are going to run only current configuration.
							SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document).LoadConfig(config);
						}

						string tempPath = Path.GetTempPath();

						// A fixed file name in the temp folder, so each run overwrites the
						// previous output.
						config.SigmaFileName = tempPath + "5D Wizard.sit";
						config.UpdateSigmaFile = false;

						RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);

						// Saved after the output file name is set, so the stored configuration
						// carries it.
						SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document).SaveConfig(config);

						// Here we run the command with the derired configuration...

						CommandExportToSigma commandExportToSigma = new CommandExportToSigma();

						// The flag is true only when the wizard reported Completed.
						sigmaProject = commandExportToSigma.liveExecute(commandData, ref message, elements, config, wizardResult == WizardResult.Completed, ref projectLibrary, window);
						// A null project with an empty message is not a failure and falls through
						// to Succeeded.
						if (sigmaProject == null)
						{
							if (!string.IsNullOrEmpty(message))
							{
								RevitUtilities.EnableTypeCoding(commandData.Application);
								return Result.Failed;
							}
						}
					}

					// In live mode the caller receives the project and opens it itself.
					if (sigmaProject != null && !liveLink)
					{
						// Launch Sigma....
						SigmaLiveCommand sigmaLive = new SigmaLiveCommand();
						sigmaLive.Execute(commandData, ref message, elements, sigmaProject, projectLibrary);
					}
				}

				// Type coding is re-enabled on the normal path; the exception handler below
				// also calls EnableTypeCoding.
				RevitUtilities.EnableTypeCoding(commandData.Application);
				return Result.Succeeded;
			}
			catch (Exception ex)
			{
				RevitUtilities.EnableTypeCoding(commandData.Application);
				return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
			}
		}
	}
}
