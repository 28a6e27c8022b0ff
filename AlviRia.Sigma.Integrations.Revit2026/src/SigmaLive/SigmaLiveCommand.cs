/*
 * Toggles a live link between the active Revit project and a Sigma project: when no link is
 * running it finds or creates a matching live project and starts the shared event handler, and
 * when one is running it stops it. The handler is a lazily created static instance used by every
 * invocation, so its IsRunning state decides which branch runs. IsSupported is a static flag set
 * from outside; while it is false the command only shows an information dialog and reports
 * success.
 */
namespace AlviRia.Sigma.Integrations.Revit2026.SigmaLive
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    using System;

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class SigmaLiveCommand : IExternalCommand
    {
        private static SigmaLiveEventHandler eventHandler = null;
        /// <summary>
        /// Creates the handler on first access and returns that same instance afterwards, so start
        /// and stop act on one shared handler.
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

        private static bool isSupported = true;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!IsSupported)
            {
                TaskDialog taskDialog = new("Sigma Revit Integration");
                taskDialog.TitleAutoPrefix = false;
                taskDialog.MainIcon = TaskDialogIcon.TaskDialogIconInformation;
                taskDialog.MainContent = "The Integration only supports project files (.rvt)";
                taskDialog.Show();
                return Result.Succeeded;
            }
            // Passing null projects makes the overload look up a linked project or ask the wizard
            // for one.
            return Execute(commandData, ref message, elements, null, null);
        }

        public static bool IsSupported { get => isSupported; set => isSupported = value; }

        /// <summary>
        /// A caller-supplied sigmaProject is started directly with createNew true and no lookup.
        /// Otherwise live-type projects are searched for an external ID matching the GUID stored in
        /// the document; a match is reused with createNew false. With no match the wizard runs in
        /// "connect" mode and may also set projectLibrary through ref. If no project results,
        /// nothing starts and the command still succeeds. Exceptions become the result returned by
        /// RevitUtilities.ExternalCommandExceptionHandler.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements, global::Sigma.ISigmaProject sigmaProject, global::Sigma.ISigmaProject projectLibrary)
        {
            try
            {
                if (!EventHandler.IsRunning)
                {
                    var createNew = true;
                    if (sigmaProject == null)
                    {
                        var document = commandData.Application.ActiveUIDocument.Document;
                        var guid = Guid.Empty;
                        // The GUID string read from the document's extensible storage is the key
                        // that ties this document to an existing live project.
                        var guidAsString = SigmaRevitToolsApplication.ExtensibleStorage(ref guid, document).GuidAsString;
                        foreach (var project in SigmaRevitToolsApplication.Sigma.Projects)
                        {
                            if (SigmaRevitToolsApplication.Sigma.ProjectType(project) == AlviRia.Sigma.Connector.SigmaConnectorProjectType.ProjectTypeLive)
                            {
                                if (!String.IsNullOrEmpty(project.FindExternalID(guidAsString)))
                                {
                                    sigmaProject = project;
                                    createNew = false;
                                    // The first matching live project wins; later ones are not
                                    // checked.
                                    break;
                                }
                            }
                        }
                        if (sigmaProject == null)
                        {
                            var sigmaWizardCommand = new SigmaWizard.WizardCommand();
                            sigmaProject = sigmaWizardCommand.LiveExecute(commandData, ref message, elements, ref projectLibrary, "connect");
                        }
                    }
                    if (sigmaProject != null)
                    {
                        // createNew is true here for wizard-created or caller-supplied projects
                        // and false only for a project found by the GUID lookup.
                        EventHandler.Start(commandData.Application, sigmaProject, createNew, projectLibrary);
                    }
                }
                else
                {
                    EventHandler.Stop();
                }

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }
    }
}
