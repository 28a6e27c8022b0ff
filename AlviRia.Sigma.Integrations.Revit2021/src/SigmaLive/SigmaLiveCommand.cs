/*
 * Toggles a live session. If the shared event handler is not running, the command finds or
 * connects a Sigma project and starts the handler; otherwise it stops it. When no project is
 * passed in, it reads a GUID from the document's extensible storage and searches Sigma projects of
 * type Project for that external ID. If none matches, a wizard in "connect" mode supplies one. The
 * handler is static and created on first access, so a second invocation stops what the first one
 * started.
 */
using System.Security.Principal;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using System;
using System.Linq;

using AlviRia.Sigma.Integrations.Revit2021.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2021.SigmaWizard;

using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2021.SigmaLive {
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    class SigmaLiveCommand : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            // isSupported is static and set from outside through IsSupported. When it is false,
            // the command only shows a notice and still returns Succeeded, so Revit reports no
            // failure.
            if (!isSupported) {
                TaskDialog taskDialog = new TaskDialog("Sigma Revit Integration");
                taskDialog.MainIcon = TaskDialogIcon.TaskDialogIconInformation;
                taskDialog.MainContent = "The Integration only supports project files (.rvt)";
                taskDialog.TitleAutoPrefix = false;
                taskDialog.Show();
                return Result.Succeeded;
            }
            //no Sigma Projects given and no calling from the CDE command possible
            return Execute(commandData, ref message, elements, null, null);
        }

        private static SigmaLiveEventHandler eventHandler = null;
        private static bool isSupported = true;

        public static bool IsSupported
        {
            get { return isSupported; }
            set { isSupported = value; }
        }

        //this method is also called by the CDE Sigma Toolset with the corresponding parameter from the CDE Ribbon
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements, ISigmaProject sigmaProject, ISigmaProject projectLibrary) {
            try {
                if (!EventHandler.IsRunning) {
                    // Stays true when the project comes from the parameter or from the wizard, so
                    // Start is told to update external IDs. Only a match found among existing
                    // projects sets it false.
                    bool updateExternalIDs = true;
                    //first check if the command is called from Sigma (sigmaProject is set from parameter)
                    if (sigmaProject == null) {
                        //check if the current document is a direct part of a Sigma Project
                        Document doc = commandData.Application.ActiveUIDocument.Document;

                        Guid projectNodeId = Guid.Empty;
                        // projectNodeId is passed by ref; only the returned GUID string is used
                        // for matching against the projects.
                        string externalId = SigmaRevitToolsApplication.ExtensibleStorage(ref projectNodeId, doc).GuidAsString;

                        foreach(ISigmaProject proj in SigmaRevitToolsApplication.Sigma.Projects){
                            // Only projects of connector type Project are searched; the first one
                            // whose FindExternalID returns a non-empty string is used.
                            if (SigmaRevitToolsApplication.Sigma.ProjectType(proj)==AlviRia.Sigma.Connector.SigmaConnectorProjectType.Project){
                                string guidString = proj.FindExternalID(externalId);
                                if (!string.IsNullOrEmpty(guidString))  {
                                    sigmaProject = proj;
                                    updateExternalIDs = false;
                                    break;
                                }
                            }
                        }
                        if (sigmaProject == null) { //project not conected to sigma, so we need to connect the project -> the WizardPage can handle that
                            WizardCommand cmd = new WizardCommand();
                            // projectLibrary is passed by ref, so the wizard can replace the
                            // library that is later handed to Start.
                            sigmaProject = cmd.liveExecute(commandData, ref message, elements, ref projectLibrary, "connect");
                        }
                    }
                    // Start is skipped when no project could be found or connected, which leaves
                    // the handler stopped.
                    if (sigmaProject != null) {
                        EventHandler.Start(commandData.Application, sigmaProject, updateExternalIDs, projectLibrary);
                    }
                }
                else {
                    EventHandler.Stop();
                }
                return Result.Succeeded;
            }
            catch (Exception ex) {
                // Any exception becomes the command result and message through the shared handler
                // instead of reaching Revit.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }

        }


        public static SigmaLiveEventHandler EventHandler
        {
            get
            {
                // Created once and then kept in a static field, so the running state persists
                // between command invocations.
                if (eventHandler == null) {
                    eventHandler = new SigmaLiveEventHandler();
                }
                return eventHandler;
            }
        }
    }
}
