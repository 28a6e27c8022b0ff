/*
 * A Revit external command that switches a live link between the active project and a Sigma
 * project on and off. If the shared event handler is not running, the command looks for a
 * Live-type Sigma project that records the document's extensible-storage GUID among its external
 * IDs. If none is found, it falls back to the wizard and then starts the handler with the project
 * it got. If the handler is running, the command stops it instead. A static flag, set from
 * outside, can block the command entirely.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using RevitUtilities;
using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaLive
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class SigmaLiveCommand : IExternalCommand
    {
        #region IExternalCommand Members

        /// <summary>
        /// Revit calls this overload, which shows an information dialog and returns Failed when
        /// IsSupported is false; otherwise it delegates with no preselected projects.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if(!isSupported)
            {
                TaskDialog td = new TaskDialog("Sigma Revit Integration");
                td.MainIcon = TaskDialogIcon.TaskDialogIconInformation;
                td.MainContent = "The Integration only supports project files (.rvt)";
                // Turning the auto prefix off keeps the dialog title exactly as given, without
                // Revit adding the add-in name in front.
                td.TitleAutoPrefix = false;
                td.Show();
                return Result.Failed;
            }

            return Execute(commandData, ref message, elements, null, null);
        }

        /// <summary>
        /// Being static, the flag is shared by every command instance and persists between runs; it
        /// starts as true.
        /// </summary>
        static bool isSupported = true;
        public static bool IsSupported
        {
            get
            {
                return isSupported;
            }
            set
            {
                isSupported = value;
            }
        }

        /// <summary>
        /// Each call acts as a toggle on the shared handler, so calling it twice starts the link
        /// and then stops it; sigmaProject and projectLibrary may be null.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements, ISigmaProject sigmaProject, ISigmaProject projectLibrary)
        {
            try
            {
                if (!EventHandler.IsRunning)
                {
                    // The flag stays true when the project came from the caller or from the
                    // wizard, and becomes false only when an existing Live project matched the
                    // document.
                    bool disconnect = true;
                    if (sigmaProject == null)
                    {
                        var document = commandData.Application.ActiveUIDocument.Document;
                        var guid = Guid.Empty;
                        // The GuidAsString of the returned storage is the key searched for in each
                        // project's external IDs.
                        var extensibleStorageGuidAsString = SigmaRevitToolsApplication.ExtensibleStorage(ref guid, document).GuidAsString;

                        // The first matching project wins because the loop breaks on it.
                        foreach (ISigmaProject project in SigmaRevitToolsApplication.Sigma.Projects)
                        {
                            if ((SigmaRevitToolsApplication.Sigma.ProjectType(project) == Connector.SigmaConnectorProjectType.Live)
                                && !string.IsNullOrEmpty(project.FindExternalID(extensibleStorageGuidAsString)))
                            {
                                sigmaProject = project;
                                disconnect = false;
                                break;
                            }
                        }

                        if (sigmaProject == null)
                        {
                            var wizardCommand = new SigmaWizard.WizardCommand();
                            // projectLibrary is passed by ref so the wizard can supply one; if the
                            // wizard returns null, nothing starts, yet the command still reports
                            // Succeeded.
                            sigmaProject = wizardCommand.LiveExecute(commandData, ref message, elements, ref projectLibrary, "connect");
                        }
                    }

                    if (sigmaProject != null)
                        EventHandler.Start(commandData.Application, sigmaProject, disconnect, projectLibrary);
                }
                else
                    EventHandler.Stop();

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any exception is turned into a Result by the shared handler, which receives the
                // message by ref.
                return RevitUtilities.RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }

        #endregion

        /// <summary>
        /// The instance is created on first access and then reused, so the running state carries
        /// over between command invocations.
        /// </summary>
        static SigmaLiveEventHandler eventHandler = null;

        public static SigmaLiveEventHandler EventHandler
        {
            get
            {
                if (null == eventHandler)
                {
                    eventHandler = new SigmaLiveEventHandler();
                }

                return eventHandler;
            }
        }
    }
}
