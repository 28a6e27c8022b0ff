/*
 * A Revit external command that switches a live link between the active Revit document and a Sigma
 * project on or off, based on whether a shared event handler is already running. When the handler
 * is idle, the command looks for a sheet-type Sigma project whose external ID matches an ID kept
 * in the document's extensible storage. If there is none, it runs a wizard to get one, then starts
 * the handler with that project. When the handler is running, the command stops it instead. A
 * static flag, set through IsSupported, can reject the command before any of this happens.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2022.SigmaDropTarget;
using AlviRia.Sigma.Integrations.Revit2022.SigmaLive;
using AlviRia.Sigma.Integrations.Revit2022.SigmaWizard;

using Sigma;
using System;

namespace AlviRia.Sigma.Integrations.Revit2022.SigmaLive
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class SigmaLiveCommand : IExternalCommand
    {
        #region Properties
        /// <summary>
        /// Static, so every instance of the command sees the same handler and running state; a
        /// later call can stop what an earlier call started.
        /// </summary>
        static private SigmaLiveEventHandler eventHandler = null;
        //true if document opened supports Sigma Live Connection; otherwise false
        static private bool isSupported = true;
        #endregion
        #region public methods
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // Rejects the command up front while the flag is cleared, without touching the event
            // handler.
            if (!isSupported)
            {
                TaskDialog td = new TaskDialog("Sigma Revit Integration")
                {
                    MainIcon = TaskDialogIcon.TaskDialogIconError,
                    MainContent = "The Integration only supports project files (.rvt)",
                    TitleAutoPrefix = false
                };
                td.Show();

                return Result.Failed;
            }
            // Passing null for both projects makes the overload find or create the Sigma project
            // itself.
            return Execute(commandData, ref message, elements, null, null);
        }

        static public bool IsSupported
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
        /// Callers that already hold a Sigma project skip the lookup and the wizard; in that case
        /// hasBeenCreated stays true when passed to Start.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements, global::Sigma.ISigmaProject sigmaProject, global::Sigma.ISigmaProject projectLibrary)
        {
            try
            {
                if (!SigmaLiveCommand.EventHandler.IsRunning)
                {
                    // Stays true unless an existing project matches the document, and tells Start
                    // whether the project was just produced.
                    bool hasBeenCreated = true;

                    if (sigmaProject == null)
                    {

                        var uiApp = commandData.Application;

                        var doc = uiApp.ActiveUIDocument.Document;

                        System.Guid documentGuid = Guid.Empty; 
                        // The string ID from the document's extensible storage entry is the key
                        // that links the document to a Sigma project.
                        string externalID = SigmaRevitToolsApplication.ExtensibleStorage(ref documentGuid, doc).GuidAsString;

                        foreach (global::Sigma.ISigmaProject item in SigmaRevitToolsApplication.Sigma.Projects)
                        {
                            // Only sheet-type projects are checked, and the first one that returns
                            // a non-empty match wins.
                            if (SigmaRevitToolsApplication.Sigma.ProjectType(item) == Connector.SigmaConnectorProjectType.spctSheet)
                            {
                                string guid = item.FindExternalID(externalID);

                                if (!string.IsNullOrEmpty(guid))
                                {
                                    sigmaProject = item;
                                    hasBeenCreated = false;
                                    break;
                                }
                            }
                        }

                        // If the wizard returns null, nothing is started, yet the command still
                        // reports Succeeded.
                        if (sigmaProject == null)
                        {
                            WizardCommand wzCmd = new WizardCommand();
                            sigmaProject = wzCmd.liveExecute(commandData, ref message, elements, ref projectLibrary, WizardCommand.LiveConnect);
                        }
                    }

                    if (sigmaProject != null)
                    {
                        SigmaLiveCommand.EventHandler.Start(commandData.Application, sigmaProject, hasBeenCreated, projectLibrary);
                    }
                }
                else
                {
                    // A second run of the command while live acts as a toggle off.
                    SigmaLiveCommand.EventHandler.Stop();
                }
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                // Exceptions are turned into a Result by the shared helper, which receives the
                // message by reference.
                return RevitUtilities.ExternalCommandExceptionHandler(exception, ref message);
            }
        }

        #endregion
        #region internal methods
        /// <summary>
        /// Created on first access and kept for the rest of the session.
        /// </summary>
        static public SigmaLiveEventHandler EventHandler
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
