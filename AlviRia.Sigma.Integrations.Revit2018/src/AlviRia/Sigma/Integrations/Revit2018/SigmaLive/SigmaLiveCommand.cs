/*
 * Toggles a live link between the active Revit document and a Sigma project. A single static event
 * handler is shared by every run of the command. When that handler is idle, the command finds or
 * creates a project and starts it. When it is already running, the command stops it. Each run
 * therefore alternates between starting and stopping the live connection.
 */
using System;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Utilities;
using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaLive
{
	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	class SigmaLiveCommand : IExternalCommand
	{
		private static SigmaLiveEventHandler eventHandler = null;
		private static bool isSupported = true;

		#region IExternalCommand Members

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{

			// IsSupported is a static flag that other code sets through the property below. When
			// it is false, the command only shows a notice and still returns Succeeded.
			if (!isSupported)
			{
				TaskDialog taskDialog = new TaskDialog("Sigma Revit Integration");
				taskDialog.MainIcon = TaskDialogIcon.TaskDialogIconInformation;
				taskDialog.MainContent = "The Integration only supports project files (.rvt)";
				taskDialog.TitleAutoPrefix = false;
				taskDialog.Show();
				return Result.Succeeded;
			}

			return Execute(commandData, ref message, elements, null, null);
		}

		public static bool IsSupported { get { return isSupported; } set { isSupported = value; } }

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements, ISigmaProject sigmaProject, ISigmaProject projectLibrary)
		{
			try
			{
				if (!EventHandler.IsRunning)
				{
					bool useSelection = true;

					if (sigmaProject == null)
					{
						Document doc = commandData.Application.ActiveUIDocument.Document;

						// get projectId
						Guid projectGuid = Guid.Empty;
						// The GUID kept in the document's extensible storage is the key used to
						// match a Sigma project through FindExternalID.
						string projectExternalID = SigmaRevitToolsApplication.ExtensibleStorage(ref projectGuid, doc).GuidAsString;

						foreach (ISigmaProject p in SigmaRevitToolsApplication.Sigma.Projects)
						{
							if (SigmaRevitToolsApplication.Sigma.ProjectType(p) == SigmaConnectorProjectType.mtProject)
							{
								string existingId = p.FindExternalID(projectExternalID);
								if (!string.IsNullOrEmpty(existingId))
								{
									sigmaProject = p;
									// A project matched by its stored ID starts the live link with
									// useSelection false. A project passed in or returned by the
									// wizard keeps it true.
									useSelection = false;

									break;
								}
							}
						}

						if (sigmaProject == null)
						{
							Integrations.Revit2026.SigmaWizard.WizardCommand wizard = new Integrations.Revit2026.SigmaWizard.WizardCommand();
							// The wizard may also replace projectLibrary through the ref argument.
							// A null result means nothing is started.
							sigmaProject = wizard.liveExecute(commandData, ref message, elements, ref projectLibrary, "connect");
						}
					}

					if (sigmaProject != null)
					{
						// start the live connection
						EventHandler.Start(commandData.Application, sigmaProject, useSelection, projectLibrary);
					}
				}
				else
				{
					// stop the live connection
					EventHandler.Stop();
				}
			}
			catch (Exception ex)
			{
				return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
			}

			return Result.Succeeded;
		}

		/// <summary>
		/// The handler is created on first access and kept in a static field, so IsRunning reflects
		/// a start made by any earlier run.
		/// </summary>
		public static SigmaLiveEventHandler EventHandler
		{
			get
			{
				if (eventHandler == null)
				{
					eventHandler = new SigmaLiveEventHandler();
				}
				return eventHandler;
			}
		}

		#endregion
	}
}
