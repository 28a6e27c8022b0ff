/*
 * Keeps a live link between the open Revit model and a Sigma project. Start records the project
 * and the model identity, creates an external event and starts a background thread running Run.
 * Run subscribes, retrying every 200 ms, then waits while the link is alive, and finally
 * unsubscribes and restores the ribbon buttons. Sigma notifications and errors on the thread are
 * never applied to Revit directly: ExecuteEvent stores the requested action in shared fields and
 * raises the external event, and Revit later calls Execute to select elements, store the file name
 * or report the error. Selections made in Revit go the other way through OnSelectionChanged, and
 * the selectedFromRevit flag makes Execute skip the echo once.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using Sigma;
using AlviRia.Sigma.Connector;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaLive
{
    internal class SigmaLiveEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// This is reset on each Start and passed by reference to every ExtensibleStorage call, so
        /// whatever value a call leaves is reused by the later calls.
        /// </summary>
        System.Guid _guid = Guid.Empty;
        /// <summary>
        /// Poll interval for subscription retries, for the liveness loop and for waiting on a
        /// pending exception report.
        /// </summary>
        const int _intervalMs = 200;
        /// <summary>
        /// Cleared by Stop, by a selection with no active document, or when the liveness loop ends;
        /// Run checks it between sleeps, so a stop takes effect within about one interval.
        /// </summary>
        bool _running = false;
        /// <summary>
        /// When true, Run removes the project with the same file name from Sigma's project list
        /// after disconnecting.
        /// </summary>
        bool _closeProject = false;
        /// <summary>
        /// Model identity read from extensible storage; it is the key for mapping between Sigma
        /// items and Revit element ids in both directions.
        /// </summary>
        string modelName;

        ISigmaProject _project = null;
        ISigmaProject _projectLibrary = null;

        /// <summary>
        /// _event is non-null for the whole connection, and Start uses that as its busy check. The
        /// _event* fields hold one pending request for Execute, so a second ExecuteEvent before
        /// Execute runs overwrites the first.
        /// </summary>
        ExternalEvent _event;
        SigmaLiveAction _eventAction;
        ISigmaProject _eventSigmaProject = null;
        ISigmaItem _eventSigmaItem = null;
        Exception _eventException = null;

        /// <summary>
        /// The last single element selected in Revit, or selected from Sigma. Selecting that same
        /// element again in Revit is not sent to Sigma.
        /// </summary>
        ElementId selectedIdRevit = ElementId.InvalidElementId;
        bool selectedFromRevit = false;

        /// <summary>
        /// Called by command to connect to the application
        /// </summary>
        /// <param name="application">Revit application</param>
        /// <param name="project">project to connect to</param>
        /// <param name="closeProject">whether to close the project when disconnecting</param>
        /// <param name="projectLibrary">project library</param>
        public void Start(Autodesk.Revit.UI.UIApplication application, ISigmaProject project, bool closeProject, ISigmaProject projectLibrary)
        {
            // ensure single connect process at a time
            if (_event == null)
            {
                // Cleared so an id left by a previous connection is not carried into this one.
                _guid = Guid.Empty;
                SigmaRevitToolsApplication.ToggleConnectButton(true);
                _project = project;
                _closeProject   = closeProject;
                _projectLibrary = projectLibrary;

                var uiDocument = application.ActiveUIDocument;
                var document = uiDocument?.Document;
                if (document != null)
                {
                    // Runs only with an active document; without one, modelName keeps its previous
                    // value and no file name is stored.
                    modelName = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document).GuidAsString;

                    if (_project != null)
                    {
                        // When a project is given, its file name goes into the model's storage
                        // now; otherwise Run keeps trying the Subscribe overload that takes no
                        // project.
                        SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document).Filename = _project.Filename;
                    }
                }

                // Created on the thread running the command, with this object as handler, so Revit
                // calls back Execute; it stays set until Run's finally disposes it.
                _event = ExternalEvent.Create(this);

                // Run polls and sleeps, so it runs on its own thread instead of blocking Revit.
                Thread thread = new Thread(Run);
                thread.Start();
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // An empty selection is ignored and keeps the remembered id.
            if (SigmaRevitToolsApplication.SelectionChanged.SelectedIds.Count > 0)
            {
                UIDocument aUIdoc = SigmaRevitToolsApplication.SelectionChanged.ActiveUIDocument;
                // With no active document there is nothing to sync with, so the link is stopped.
                if (aUIdoc == null)
                    _running = false;
                else
                {
                    if (SigmaRevitToolsApplication.SelectionChanged.SelectedIds.Count == 1)
                    {
                        Element elSelected = null;
                        // With one id the loop runs once; elSelected stays null when that element
                        // is the one already remembered, so reselecting it does nothing.
                        foreach (ElementId id in SigmaRevitToolsApplication.SelectionChanged.SelectedIds)
                        {
                            if (id != selectedIdRevit)
                            {
                                elSelected = aUIdoc.Document.GetElement(id);
                                selectedIdRevit = id;
                            }
                        }
                        if (elSelected != null)
                        {
                            try
                            {
                                // The element id text, e.g. "12345", is looked up under modelName.
                                // The flag is set before SelectedItem, so if Sigma reports this
                                // selection back, Execute skips it.
                                ISigmaItem item = this._project.FindItemByExternalID(this.modelName, selectedIdRevit.ToString());
                                if (item != null && !ReferenceEquals(_project.SelectedItem, item))
                                {
                                    selectedFromRevit = true;
                                    _project.SelectedItem = item;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The error goes through the external event so that it is reported
                                // from Revit's API context.
                                ExecuteEvent(SigmaLiveAction.HandleException, null, null, ex);
                            }
                        }
                    }
                    else
                        if (SigmaRevitToolsApplication.SelectionChanged.SelectedIds.Count > 1)
                            selectedIdRevit = ElementId.InvalidElementId;
                }
            }
        }

        public void application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            // Only a successful close ends the link; a cancelled or failed close leaves it
            // running.
            if (args.Status == RevitAPIEventStatus.Succeeded)
            {
                Stop();
            }
        }

        /// <summary>
        /// Thread function
        /// </summary>
        void Run()
        {
            try
            {
                // Set before subscribing, so a Stop during the retry loop can end it.
                _running = true;

                // A given project is subscribed directly. If that fails, the project is dropped
                // and the loop below retries the project-less Subscribe every 200 ms until it
                // returns a project or the link is stopped.
                if (_project != null)
                {
                    // attempt to subscribe
                    if (!SigmaRevitToolsApplication.Sigma.Subscribe(_project, SigmaConnectorProjectType.spctSPP, OnProjectNotify, OnProjectNotifyItem))
                        _project = null;
                }
                // wait for subscription
                while (_project == null && _running)
                {
                    Thread.Sleep(_intervalMs);
                    _project = SigmaRevitToolsApplication.Sigma.Subscribe(SigmaConnectorProjectType.spctSPP, OnProjectNotify, OnProjectNotifyItem);
                }

                // Skipped when stopped before a subscription succeeded, in which case _project may
                // be null.
                if (_running)
                {
                    SigmaRevitToolsApplication.EnableRefreshButton(true);
                    SigmaRevitToolsApplication.EnableConnectSettings(false);
                    // The stored file name is updated only when the project's name has an
                    // extension.
                    if (!String.IsNullOrEmpty(Path.GetExtension(_project.Filename)))
                    {
                        ExecuteEvent(SigmaLiveAction.UpdateFileName, _project, null, null);
                    }
                    // The handler is attached only once the link is up, and the finally below
                    // removes it together with the Sigma subscription.
                    SigmaRevitToolsApplication.SelectionChanged.SelectionChanged += OnSelectionChanged;
                    // wait for unsubscription
                    try
                    {
                        // Ends when Stop is called, for example by a Sigma shutdown notification
                        // or a closed document, or when Sigma reports the project is no longer
                        // running.
                        while (_running && SigmaRevitToolsApplication.Sigma.IsRunning(_project))
                        {
                            Thread.Sleep(_intervalMs);
                        }
                        // Also cleared here, so IsRunning reads false when the loop ended because
                        // Sigma stopped.
                        _running = false;
                    }
                    finally
                    {
                        SigmaRevitToolsApplication.SelectionChanged.SelectionChanged -= OnSelectionChanged;
                        SigmaRevitToolsApplication.Sigma.Unsubscribe(_project, OnProjectNotify, OnProjectNotifyItem);
                    }
                }

                // Removes the first project in Sigma's list with a matching file name; any failure
                // is ignored, so the button reset below still happens.
                if (_closeProject)
                {
                    try
                    {
                        string currProject = _project.Filename;
                        for (int i = 0; i < (int)SigmaRevitToolsApplication.Sigma.Projects.Count; i++)
                        {
                            if (SigmaRevitToolsApplication.Sigma.Projects[i].Filename == currProject)
                            {
                                SigmaRevitToolsApplication.Sigma.Projects.Remove(i);
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                _projectLibrary = null;

                // Puts the ribbon back into its disconnected state.
                SigmaRevitToolsApplication.ToggleConnectButton(false);
                SigmaRevitToolsApplication.EnableRefreshButton(false);
                SigmaRevitToolsApplication.EnableConnectSettings(true);
            }
            catch (Exception ex)
            {
                // After raising the report, the thread waits until Execute clears _eventException,
                // so _event is not disposed before Revit handles it.
                ExecuteEvent(SigmaLiveAction.HandleException, null, null, ex);
                while (ProcessingException)
                {
                    Thread.Sleep(_intervalMs);
                }
            }
            finally
            {
                // Disposing and nulling _event lets the next Start begin a new connection.
                _event.Dispose();
                _event = null;
                _project = null;
            }
        }

        /// <summary>
        /// Call to stop thread function
        /// </summary>
        public void Stop()
        {
            // This only signals; Run notices within one interval and does the cleanup on its own
            // thread.
            _running = false;
        }

        #region SIGMA interaction

        /// <summary>
        /// Process connection notify
        /// </summary>
        void OnProjectNotify(object sender, ProjectNotifyEventArgs e)
        {
            // Activation selects elements only for insight items, a save refreshes the stored file
            // name, and a Sigma shutdown ends the link.
            switch (e.Notification)
            {
                case SigmaProjectNotification.spnChildItemActivated:
                    if (e.Project.ActiveItem is ISigmaItemInsight)
                    {
                        ExecuteEvent(SigmaLiveAction.SelectElements, e.Project, e.Project.ActiveItem, null);
                    }
                    break;
                case SigmaProjectNotification.spnSaved:
                    ExecuteEvent(SigmaLiveAction.UpdateFileName, e.Project, null, null);
                    break;
                case SigmaProjectNotification.spnShutdown:
                    Stop();
                    break;
            }
        }

        /// <summary>
        /// Process items notify
        /// </summary>
        void OnProjectNotifyItem(object sender, ProjectNotifyItemEventArgs e)
        {
            // An item selected in Sigma is mirrored as a Revit selection through the external
            // event.
            switch (e.Notification)
            {
                case SigmaItemNotification.sinSelected:
                    ExecuteEvent(SigmaLiveAction.SelectElements, e.Project, e.Item, null);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Whether thread function is currently running
        /// </summary>
        public bool IsRunning
        {
            get { return _running; }
        }

        #region Event interaction

        /// <summary>
        /// Execute Revit operation during next idle loop
        /// </summary>
        /// <param name="action">operation to perform</param>
        public void ExecuteEvent(SigmaLiveAction action, ISigmaProject project, ISigmaItem item, Exception ex)
        {
            // ensure only processing one event at a time
            if (!ProcessingException)
            {
                // While an exception report is pending, new requests are dropped, so the exception
                // fields are not overwritten before Execute shows them.
                _eventAction = action;
                _eventSigmaProject = project;
                _eventSigmaItem = item;
                _eventException = ex;
                // Raise only queues the request; Revit calls Execute later on its own thread, and
                // that is when these fields are read.
                _event.Raise();
                RevitUtilities.ToggleForegroundWindow(Autodesk.Windows.ComponentManager.ApplicationWindow);
            }
        }

        bool ProcessingException
        {
            // A non-null stored exception means a HandleException request is waiting; Execute
            // clears it after showing the report.
            get { return _eventException != null; }
        }

        /// <summary>
        /// Revit communication function
        /// </summary>
        public void Execute(UIApplication uiApp)
        {
            try
            {
                UIDocument uidoc = uiApp.ActiveUIDocument;
                switch (_eventAction)
                {
                    case SigmaLiveAction.SelectElements:
                        // When the selection came from Revit, this is skipped once and the flag is
                        // reset, so Revit's own selection is not overwritten by its echo.
                        if (!selectedFromRevit)
                        {
                            ICollection<ElementId> ids = new List<ElementId>();
                            SelectElements(ids, _eventSigmaItem);
                            // An item with no matching elements leaves the current Revit selection
                            // unchanged.
                            if (ids.Count > 0)
                            {
                                uidoc.Selection.SetElementIds(ids);
                                uidoc.RefreshActiveView();
                            }
                        }
                        else
                            selectedFromRevit = false;
                        break;

                    case SigmaLiveAction.UpdateFileName:
                        var document = uidoc?.Document;
                        if (document != null)
                        {
                            // Writes the Sigma file name into model storage; the saved export
                            // configuration is rewritten only when its file name differs from the
                            // project's.
                            SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document).Filename = _eventSigmaProject.Filename;
                            var exportConfiguration = new ExportConfiguration.ExportConfiguration();
                            SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document).LoadConfig(exportConfiguration);
                            if (exportConfiguration.SigmaFileName != _eventSigmaProject.Filename)
                            {
                                exportConfiguration.SigmaFileName = _eventSigmaProject.Filename;
                                SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document).SaveConfig(exportConfiguration);
                            }

                            SigmaRevitToolsApplication.EnableRefreshButton(true);
                            SigmaRevitToolsApplication.EnableConnectSettings(false);
                        }
                        break;

                    case SigmaLiveAction.HandleException:
                        // Clearing _eventException afterwards releases Run's wait loop and lets
                        // ExecuteEvent accept requests again.
                        RevitUtilities.ShowMessageAndSendBugReport("5D Live Connection",
                            string.Format("Revit encountered an unexpected condition:\n\n{0}", _eventException.Message),
                            _eventException);
                        _eventException = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures inside Execute are reported directly rather than through ExecuteEvent.
                RevitUtilities.ShowMessageAndSendBugReport("5D Live Connection",
                    string.Format("External Event handler encountered an unexpected condition:\n\n{0}", ex.Message),
                    ex);
            }
        }

        /// <summary>
        /// Collects the Revit elements linked to the given item
        /// </summary>
        /// <param name="elementIds">collection receiving the element ids</param>
        /// <param name="aItem">item whose leaf elements are selected</param>
        void SelectElements(ICollection<ElementId> elementIds, ISigmaItem aItem)
        {
            if (aItem == null) return;

            // Leaf external ids for this model are parsed as integer element ids; e.g. "345"
            // becomes ElementId 345, and entries that are not numbers are skipped.
            ISigmaStrings leafIDs = aItem.GetLeafExternalIDs(modelName);
            if (leafIDs == null) return;

            // select leaf items
            for (int i = 0; i < leafIDs.Count; i++)
            {
                int elemId;
                if (Int32.TryParse(leafIDs[i], out elemId))
                {
                    ElementId eId = new ElementId(elemId);

                    // Invalid ids and duplicates are dropped, so each element appears once in the
                    // selection.
                    if (eId != ElementId.InvalidElementId && !elementIds.Contains(eId))
                        elementIds.Add(eId);
                }
            }
            // When the result is a single element, it is remembered, so selecting it in Revit
            // right afterwards is not sent back to Sigma.
            if (elementIds.Count == 1)
                selectedIdRevit = elementIds.FirstOrDefault();
        }

        #endregion

        #region IExternalEventHandler Members

        public string GetName()
        {
            return "SigmaLive external event handler";
        }

        #endregion
    }
}
