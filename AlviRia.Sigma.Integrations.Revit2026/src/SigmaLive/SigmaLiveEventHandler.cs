/*
 * Links Revit selection with items in a Sigma project. Start records the project and the model
 * key, creates an ExternalEvent and starts a polling thread. While the thread is connected, a
 * single selected Revit element selects the matching Sigma item. Sigma selection or activation
 * queues SelectElements, which Execute runs on Revit's API thread to select the item's elements.
 * Save notifications store the project filename in the document. When Stop is called or Sigma
 * stops running, the thread unsubscribes, resets the ribbon buttons, may remove the project, and
 * disposes the event so Start can run again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using Autodesk.Windows;
using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaLive
{
    internal class SigmaLiveEventHandler : IExternalEventHandler
    {
        // keep track of the model
        private string modelName;
        // keep track if the selection change originated from Revit
        private bool selectedFromRevit;
        // flag to indicate that an event is being processed
        private bool _running;
        private ISigmaProject _project;
        // Close this project when LiveLink is stopped?
        private bool _closeProject;
        private ISigmaProject _projectLibrary;
        // event flow
        private ExternalEvent _event;
        private Guid _guid = Guid.Empty;
        private SigmaLiveAction _eventAction;
        private ISigmaProject _eventSigmaProject;
        private ISigmaItem _eventSigmaItem;
        private Exception _eventException;
        // keep track of the selected id from Revit
        private ElementId selectedIdRevit = ElementId.InvalidElementId;
        // event interval
        private readonly int _intervalMs = 200;

        /// <summary>
        /// Does nothing while a session's event exists. Run clears _event when it finishes, which
        /// allows the next Start.
        /// </summary>
        public void Start(UIApplication application, ISigmaProject project, bool closeProject, ISigmaProject projectLibrary)
        {
            if (_event == null)
            {
                _guid = Guid.Empty;
                // toggle connection buttons
                SigmaRevitToolsApplication.ToggleConnectButton(true);
                _project = project;
                _closeProject = closeProject;
                _projectLibrary = projectLibrary;
                // get name of the active document
                UIDocument uiDoc = application.ActiveUIDocument;
                if (uiDoc != null)
                {
                    Document doc = uiDoc.Document;
                    if (doc != null)
                    {
                        // The same model key is later used to match Revit element ids to Sigma
                        // items. The project filename is written to storage at once if a project
                        // was given.
                        modelName = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, doc).GuidAsString;
                        if (_project != null)
                            SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, doc).Filename = _project.Filename;
                    }
                }
                _event = ExternalEvent.Create(this);
                Thread t = new Thread(Run);
                t.Start();
            }
        }

        /// <summary>
        /// Only a single selection drives Sigma. Selecting the same element again is ignored, and a
        /// multi-selection resets the remembered id. If no UI document is available, the link
        /// stops.
        /// </summary>
        private void OnSelectionChanged(object sender, System.EventArgs args)
        {
            if (SigmaRevitToolsApplication.SelectionChanged.SelectedIds.Count > 0)
            {
                UIDocument uiDoc = SigmaRevitToolsApplication.SelectionChanged.ActiveUIDocument;
                if (uiDoc == null)
                {
                    _running = false;
                    return;
                }
                if (SigmaRevitToolsApplication.SelectionChanged.SelectedIds.Count == 1)
                {
                    Element e = null;
                    // only evaluate the first item in the collection
                    foreach (ElementId id in SigmaRevitToolsApplication.SelectionChanged.SelectedIds)
                    {
                        // If the id matches the last one evaluated, e stays null and no lookup
                        // happens.
                        if (id != selectedIdRevit)
                        {
                            e = uiDoc.Document.GetElement(id);
                            selectedIdRevit = id;
                        }
                    }
                    if (e != null)
                    {
                        try
                        {
                            ISigmaItem item = _project.FindItemByExternalID(modelName, selectedIdRevit.ToString());
                            if (item != null)
                            {
                                if (_project.SelectedItem != item)
                                {
                                    // Set before SelectedItem changes, so that the SelectElements
                                    // action this change produces is skipped in Execute instead of
                                    // reselecting in Revit.
                                    selectedFromRevit = true;
                                    _project.SelectedItem = item;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ExecuteEvent(SigmaLiveAction.HandleException, null, null, ex);
                        }
                    }
                }
                // reset last selected id if more than one Element is selected, so that the first
                // Element of a multi selection can be evaluated in Sigma 
                else if (SigmaRevitToolsApplication.SelectionChanged.SelectedIds.Count > 1)
                    selectedIdRevit = ElementId.InvalidElementId;
            }
        }

        public void Application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            if (args.Status == RevitAPIEventStatus.Succeeded)
                Stop();
        }

        /// <summary>
        /// Runs the whole session on its own thread. It subscribes, waits while Sigma runs,
        /// unsubscribes and resets the UI, and it always disposes the event at the end.
        /// </summary>
        private void Run()
        {
            try
            {
                _running = true;
                // try to connect to an active project
                if (_project == null || !SigmaRevitToolsApplication.Sigma.Subscribe(_project, SigmaConnectorProjectType.mtProject,
                    OnProjectNotify, OnProjectNotifyItem))
                    _project = null;
                // if there's no project to connect, run in "idle" mode until a project is set again
                while (_project == null && _running)
                {
                    Thread.Sleep(_intervalMs);
                    _project = SigmaRevitToolsApplication.Sigma.Subscribe(SigmaConnectorProjectType.mtProject,
                        OnProjectNotify, OnProjectNotifyItem);
                }
                if (_running)
                {
                    // enable refresh button on UI thread
                    SigmaRevitToolsApplication.EnableRefreshButton(true);
                    // disable settings to connect to different instance of Sigma
                    SigmaRevitToolsApplication.EnableConnectSettings(false);

                    // Only a project whose filename has an extension triggers the filename update
                    // in Revit.
                    if (!string.IsNullOrEmpty(Path.GetExtension(_project.Filename)))
                    {
                        // rename project in Revit
                        ExecuteEvent(SigmaLiveAction.UpdateFileName, _project, null, null);
                    }

                    // The selection handler is attached only while connected. The finally block
                    // detaches it and unsubscribes even if the wait loop throws.
                    SigmaRevitToolsApplication.SelectionChanged.SelectionChanged += new System.EventHandler(OnSelectionChanged);
                    try
                    {
                        while (_running && SigmaRevitToolsApplication.Sigma.IsRunning(_project))
                            Thread.Sleep(_intervalMs);
                        _running = false;
                    }
                    finally
                    {
                        SigmaRevitToolsApplication.SelectionChanged.SelectionChanged -= OnSelectionChanged;
                        SigmaRevitToolsApplication.Sigma.Unsubscribe(_project, OnProjectNotify, OnProjectNotifyItem);
                    }
                }
                // The owned project is found by filename in Sigma's project list, and the first
                // match is removed. Failures are ignored.
                if (_closeProject)
                {
                    try
                    {
                        string filename = _project.Filename;
                        for (int i = 0; i < SigmaRevitToolsApplication.Sigma.Projects.Count; i++)
                            if (SigmaRevitToolsApplication.Sigma.Projects[i].Filename == filename)
                            {
                                SigmaRevitToolsApplication.Sigma.Projects.Remove(i);
                                break;
                            }
                    }
                    catch (Exception) { }
                }
                // Restores the ribbon to its disconnected state.
                _projectLibrary = null;
                SigmaRevitToolsApplication.ToggleConnectButton(false);
                SigmaRevitToolsApplication.EnableRefreshButton(false);
                SigmaRevitToolsApplication.EnableConnectSettings(true);
            }
            catch (Exception ex)
            {
                ExecuteEvent(SigmaLiveAction.HandleException, null, null, ex);
                while (this.ProcessingException)
                    Thread.Sleep(this._intervalMs);
            }
            finally
            {
                // Clearing _event here is what lets a later Start begin a new session.
                _event.Dispose();
                _event = null;
                _project = null;
            }
        }

        public void Stop()
        {
            _running = false;
        }

        /// <summary>
        /// A save queues a filename update. Activation of an insight item queues element selection,
        /// and a shutdown stops the thread.
        /// </summary>
        private void OnProjectNotify(object sender, ProjectNotifyEventArgs e)
        {
            switch (e.Notification)
            {
                case SigmaProjectNotification.spnSaved:
                    ExecuteEvent(SigmaLiveAction.UpdateFileName, e.Project, null, null);
                    break;
                case SigmaProjectNotification.spnChildItemActivated:
                    if (e.Project.ActiveItem is ISigmaItemInsight)
                        ExecuteEvent(SigmaLiveAction.SelectElements, e.Project, e.Project.ActiveItem, null);
                    break;
                case SigmaProjectNotification.spnShutdown:
                    Stop();
                    break;
            }
        }

        private void OnProjectNotifyItem(object sender, ProjectNotifyItemEventArgs e)
        {
            if (e.Notification == SigmaItemNotification.sinSelected)
                ExecuteEvent(SigmaLiveAction.SelectElements, e.Project, e.Item, null);
        }

        public bool IsRunning
        {
            get { return _running; }
        }

        /// <summary>
        /// The arguments are stored for Execute and the event is raised. Nothing happens while an
        /// earlier exception has not yet been shown.
        /// </summary>
        public void ExecuteEvent(SigmaLiveAction action, ISigmaProject project, ISigmaItem item, Exception ex)
        {
            if (!ProcessingException)
            {
                _eventAction = action;
                _eventSigmaProject = project;
                _eventSigmaItem = item;
                _eventException = ex;
                _event.Raise();
                RevitUtilities.ToggleForegroundWindow(ComponentManager.ApplicationWindow);
            }
        }

        private bool ProcessingException
        {
            get { return _eventException != null; }
        }

        /// <summary>
        /// Runs on Revit's API thread. SelectElements selects the item's leaf elements unless the
        /// change came from Revit. UpdateFileName stores the project filename and keeps the export
        /// configuration's SigmaFileName in step.
        /// </summary>
        public void Execute(UIApplication uiApp)
        {
            try
            {
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                switch (_eventAction)
                {
                    case SigmaLiveAction.SelectElements:
                        if (!selectedFromRevit)
                        {
                            ICollection<ElementId> elementIds = new List<ElementId>();
                            SelectElements(elementIds, _eventSigmaItem);
                            if (elementIds.Count > 0)
                            {
                                uiDoc.Selection.SetElementIds(elementIds);
                                uiDoc.RefreshActiveView();
                            }
                        }
                        else
                        {
                            selectedFromRevit = false;
                        }
                        break;
                    case SigmaLiveAction.UpdateFileName:
                        if (uiDoc != null)
                        {
                            Document doc = uiDoc.Document;
                            if (doc != null)
                            {
                                SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, doc).Filename = _eventSigmaProject.Filename;
                                ExportConfiguration.ExportConfiguration exportConfiguration = new ExportConfiguration.ExportConfiguration();
                                SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, doc).LoadConfig(exportConfiguration);
                                // The configuration is saved only when the stored Sigma filename
                                // differs.
                                if (exportConfiguration.SigmaFileName != _eventSigmaProject.Filename)
                                {
                                    exportConfiguration.SigmaFileName = _eventSigmaProject.Filename;
                                    SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, doc).SaveConfig(exportConfiguration);
                                }
                                SigmaRevitToolsApplication.EnableRefreshButton(true);
                                SigmaRevitToolsApplication.EnableConnectSettings(false);
                            }
                        }
                        break;
                    case SigmaLiveAction.HandleException:
                        RevitUtilities.ShowMessageAndSendBugReport("5D Live Connection",
                            string.Format("Revit encountered an unexpected condition:\n\n{0}", _eventException.Message),
                            _eventException);
                        _eventException = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                RevitUtilities.ShowMessageAndSendBugReport("5D Live Connection",
                    string.Format("External Event handler encountered an unexpected condition:\n\n{0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Reads the item's leaf external ids for this model, parses them as int and drops
        /// duplicates. For example, ["12","x","12","40"] yields 12 and 40. Values outside int range
        /// fail TryParse and are skipped.
        /// </summary>
        private void SelectElements(ICollection<ElementId> elementIds, ISigmaItem aItem)
        {
            if (aItem == null)
                return;

            ISigmaStrings externalIds = aItem.GetLeafExternalIDs(modelName);

            if (externalIds == null)
                return;

            for (int i = 0; i < externalIds.Count; i++)
            {
                int id;
                if (int.TryParse(externalIds[i], out id))
                {
                    ElementId elementId = new ElementId((long)id);
                    if (elementId != ElementId.InvalidElementId && !elementIds.Contains(elementId))
                        elementIds.Add(elementId);
                }
            }

            // keep track of last item selected
            if (elementIds.Count == 1)
                selectedIdRevit = elementIds.FirstOrDefault();
        }

        public string GetName()
        {
            return "SigmaLive external event handler";
        }
    }
}
