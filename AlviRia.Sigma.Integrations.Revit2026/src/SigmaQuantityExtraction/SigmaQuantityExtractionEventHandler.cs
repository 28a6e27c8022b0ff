/*
 * Links a modeless Revit window to a running Sigma project through a background polling thread and
 * a Revit external event. TogglePane creates the window and calls Start, which loads the export
 * configuration, creates the external event and starts Run on its own thread. Run polls until it
 * can subscribe to Sigma, queues Initialize, waits while running, then unsubscribes and queues
 * Finalize. ExecuteEvent queues actions from that thread and from Sigma callbacks, and Execute
 * drains them inside the Revit API context. The threads share _running, _checkPage,
 * _eventException and modelessWindow as signals.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using Sigma;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction
{
    /// <summary>
    /// Provides external event handling functions.
    /// </summary>
    internal partial class SigmaQuantityExtractionEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Reset to Guid.Empty in Start and passed by reference to ExtensibleStorage, and then
        /// reused by Hide when it saves the configuration.
        /// </summary>
        private Guid _guid = Guid.Empty;
        private SigmaQuantityExtractionPage modelessWindow;
        private readonly ICollection<ElementId> selectedIds = new List<ElementId>();

        /// <summary>
        /// Both of Run's loops and its waits for the handler poll at this interval, so a Stop takes
        /// effect within about 200 ms.
        /// </summary>
        private readonly int _intervalMs = 200;
        private ExportConfiguration.ExportConfiguration _config;
        /// <summary>
        /// Set by Run and cleared by Stop, which is reached from the toggle, from closing the
        /// document or from a Sigma shutdown notification.
        /// </summary>
        private bool _running = false;
        /// <summary>
        /// Raised by the background thread when the window must be closed but no Finalize action is
        /// queued, so that Application_Idling closes it on Revit's thread.
        /// </summary>
        private bool _checkPage = false;

        private ISigmaProject _project;

        // Variables specific to the Revit external event
        private ExternalEvent _event;
        private SigmaQuantityExtractionAction _eventAction;
        /// <summary>
        /// Filled from the background thread and from Sigma callbacks and emptied in Execute, so
        /// every access is under a lock on the queue itself.
        /// </summary>
        private readonly Queue<Tuple<SigmaQuantityExtractionAction, ISigmaProject, ISigmaItem>> _eventQueue =
            new Queue<Tuple<SigmaQuantityExtractionAction, ISigmaProject, ISigmaItem>>();

        // Revit API context parameters
        private ISigmaProject _eventSigmaProject;
        private ISigmaItem _eventSigmaItem;
        /// <summary>
        /// While this is non-null, ProcessingException is true and ExecuteEvent drops every new
        /// action until the HandleException action clears it.
        /// </summary>
        private Exception _eventException;

        #region Event handlers

        /// <summary>
        /// Runs on every Revit idle cycle, but it only acts when the background thread has
        /// requested a close.
        /// </summary>
        public void Application_Idling(object sender, IdlingEventArgs e)
        {
            // Close the window from the Revit API context when requested by the background thread.
            if (_checkPage && modelessWindow != null)
            {
                try
                {
                    modelessWindow.Close();
                }
                finally
                {
                    // Set it to null because it's an event handler and may try to close
                    // the window again.
                    modelessWindow = null;
                }
            }
            // Set the flag so we don't check again
            _checkPage = false;
        }

        /// <summary>
        /// A document close that did not succeed leaves the link running.
        /// </summary>
        public void Application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            if (args.Status == RevitAPIEventStatus.Succeeded)
            {
                Stop();
            }
        }

        /// <summary>
        /// Has three states: with no window it creates one, a hidden window is shown again, and a
        /// visible window is stopped through the background thread rather than closed here.
        /// </summary>
        public void TogglePane(UIApplication application)
        {
            if (modelessWindow == null)
            {
                // Hook up and check that Sigma is running.
                modelessWindow = new SigmaQuantityExtractionPage(application) { Topmost = true };

                // Setting topmost allows it to show if we aren't covering the whole screen.
                modelessWindow.Show();
                // The window is already shown, so if Start finds no active document or an existing
                // event, the window stays open without a link.
                Start(application);
            }
            else if (modelessWindow.Visibility == Visibility.Hidden)
            {
                modelessWindow.Visibility = Visibility.Visible;
            }
            else
            {
                Stop();
            }
        }

        private void Start(UIApplication application)
        {
            Autodesk.Revit.UI.UIDocument uiDoc = application.ActiveUIDocument;
            if (uiDoc != null
                && uiDoc.Document != null
                && _event == null)
            {
                // Start main thread loop
                _guid = Guid.Empty;
                application.Idling += Application_Idling;
                SigmaExtensibleStorage extensibleStorage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid,uiDoc.Document);
                _config = new ExportConfiguration.ExportConfiguration();
                extensibleStorage.LoadConfig(_config);
                ExportConfigurationData data = new ExportConfigurationData(uiDoc.Document, extensibleStorage);
                // An empty category list in the stored configuration is replaced by the categories
                // found in the model.
                if (_config.Categories.Count == 0)
                {
                    data.PopulateCategoriesFromModel(_config, false);
                }
                modelessWindow.EnableQuantityExtraction(_config,data);
                // Must come before the thread starts, because Run's ExecuteEvent calls do nothing
                // while _event is null, and Run's finally disposes it.
                _event = ExternalEvent.Create(this);
                var thread = new Thread(new ThreadStart(Run));
                thread.Start();
            }
        }

        /// <summary>
        /// Background loop: waits for Sigma, subscribes to its project events
        /// and forwards them to the external event handler.
        /// </summary>
        private void Run()
        {
            try
            {
                _project = null;

                // Wait until Sigma is running
                _running = true;
                // Subscribe returns null until Sigma is available. For example, if Sigma starts
                // three seconds later, this takes about 15 attempts, and a Stop during the wait
                // leaves without subscribing.
                while(_project == null && _running)
                {
                    Thread.Sleep(_intervalMs);
                    _project = SigmaRevitToolsApplication.Sigma.Subscribe(
                        SigmaConnectorProjectType.mtProject,
                        OnProjectNotify,
                        OnProjectNotifyItem);
                }

                if (_running)
                {
                    // Initialize is queued before the selection handler is attached, so the window
                    // is set up before selection updates reach it.
                    ExecuteEvent(SigmaQuantityExtractionAction.Initialize, _project, null, null);
                    SigmaRevitToolsApplication.SelectionChanged.SelectionChanged += OnSelectionChanged;
                    try
                    {
                        // Process until signal to stop or Sigma is no longer running.
                        while (_running && SigmaRevitToolsApplication.Sigma.IsRunning(_project))
                        {
                            Thread.Sleep(_intervalMs);
                        }
                    }
                    finally
                    {
                        // Add a finally so that if Sigma crashes we can still unsubscribe
                        // from events.
                        SigmaRevitToolsApplication.SelectionChanged.SelectionChanged -= OnSelectionChanged;
                        // Run only unsubscribes with the same callbacks it subscribed with, so
                        // they stay paired.
                        SigmaRevitToolsApplication.Sigma.Unsubscribe(
                            _project,
                            OnProjectNotify,
                            OnProjectNotifyItem);
                    }
                }

                // Finalize
                if (modelessWindow.SigmaQuantityExtraction_Initialized)
                {
                    // Finalize closes the window in the Revit context and sets modelessWindow to
                    // null. The thread waits for that, so _event is not disposed in the finally
                    // before the handler has run.
                    ExecuteEvent(SigmaQuantityExtractionAction.Finalize, null, null, null);
                    // Wait until the window stops
                    while (modelessWindow != null)
                    {
                        Thread.Sleep(_intervalMs);
                    }
                }
                else
                {
                    // The window was never initialized, for example when it was stopped before
                    // Sigma ran, so Idling closes it instead.
                    _checkPage = true;
                }
            }
            catch (Exception ex)
            {
                // Queuing this sets _eventException, and the loop below blocks until
                // HandleException has shown the report and cleared it.
                ExecuteEvent(SigmaQuantityExtractionAction.HandleException, null, null, ex);
                // Wait for the exception handler to finish
                while (ProcessingException)
                {
                    Thread.Sleep(_intervalMs);
                }
                _checkPage = true;
            }
            finally
            {
                // Clearing _event lets a later Start create a new event and thread.
                _event.Dispose();
                _event = null;
                _project = null;
            }
        }

        /// <summary>
        /// Stops processing incoming events.
        /// </summary>
        public void Stop()
        {
            // Only sets a flag; the teardown happens on the background thread at its next poll.
            _running = false;
        }
        private void OnProjectNotify(object sender, ProjectNotifyEventArgs e)
        {
            if (e.Notification == SigmaProjectNotification.spnShutdown)
            {
                Stop();
            }
        }

        private void OnProjectNotifyItem(object sender, ProjectNotifyItemEventArgs e)
        {
            // Only selection notifications are forwarded, and they carry the notifying project so
            // that the handler can read its active item.
            if (e.Notification == SigmaItemNotification.sinSelected)
            {
                ExecuteEvent(
                    SigmaQuantityExtractionAction.SetActiveItem,
                    e.Project,
                    e.Item,
                    null);
            }
        }

        /// <summary>
        /// Saves the current configuration to the document's extensible storage, using the guid set
        /// in Start, before hiding the window.
        /// </summary>
        public void Hide(UIDocument uiDoc)
        {
            // We don't need to get the design options because we come from another context
            SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document).SaveConfig(_config);
            modelessWindow.Visibility = Visibility.Hidden;
        }

        public void Unhide()
        {
            modelessWindow.Visibility = Visibility.Visible;
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            SetSelected();
        }

        private void SetSelected()
        {
            // Rebuilds the list from Revit's current selection each time, both when the selection
            // changes and during Initialize.
            selectedIds.Clear();
            foreach (ElementId id in SigmaRevitToolsApplication.SelectionChanged.SelectedIds)
            {
                selectedIds.Add(id);
            }
            modelessWindow.SigmaQuantityExtraction_SetSelected();
        }

        /// <summary>
        /// This function returns the type id of the selected element and the element itself.
        /// It is designed for displaying the selection in Sigma's selection list.
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        public ElementId SelectedElementInfo(UIApplication uiApp, out Element element)
        {
            // Returns null for no selection, the type id for exactly one element, and
            // InvalidElementId for several. For example, three selected elements give
            // InvalidElementId with element left null.
            ElementId id = null;
            element = null;
            if (selectedIds != null)
            {
                switch (selectedIds.Count)
                {
                    case 0:
                        break;
                    case 1:
                        // Get the first ID only
                        UIDocument uiDoc = uiApp.ActiveUIDocument;
                        foreach (ElementId selectedId in selectedIds)
                        {
                            // Get the element from Revit
                            element = uiDoc.Document.GetElement(selectedId);

                            // Get the element type
                            id = element.GetTypeId();
                        }
                        break;
                    default:
                        id = ElementId.InvalidElementId;
                        break;
                }
            }
            return id;
        }
        #endregion

        /// <summary>
        /// Can be called from any thread, because it only queues the action and asks Revit to call
        /// Execute later in the API context.
        /// </summary>
        public void ExecuteEvent(SigmaQuantityExtractionAction action, ISigmaProject project, ISigmaItem item, Exception ex)
        {
            // We're throwing up a wall to ignore events when there is an exception
            if (!ProcessingException
                && _event != null)
            {
                lock (_eventQueue)
                {
                    _eventQueue.Enqueue(Tuple.Create(action, project, item));
                }
                // Set after the action is queued, so a HandleException entry already makes
                // ProcessingException true when it is dequeued.
                _eventException = ex;
                _event.Raise();
                RevitUtilities.ToggleForegroundWindow(Autodesk.Windows.ComponentManager.ApplicationWindow);
            }
        }

        private bool ProcessingException
        {
            get { return _eventException != null; }
        }

        /// <summary>
        /// Copies the tuple into fields that ExecuteAction reads, so that each action sees only its
        /// own project and item.
        /// </summary>
        private bool TryDequeueEvent()
        {
            lock (_eventQueue)
            {
                if (_eventQueue.Count == 0)
                {
                    return false;
                }
                var next = _eventQueue.Dequeue();
                _eventAction = next.Item1;
                _eventSigmaProject = next.Item2;
                _eventSigmaItem = next.Item3;
                return true;
            }
        }

        #region IExternalEventHandler overrides
        public void Execute(UIApplication uiApp)
        {
            // Empties the queue, so several actions queued before Revit calls Execute are all
            // handled in one call.
            while (TryDequeueEvent())
            {
                ExecuteAction(uiApp);
            }
        }

        private void ExecuteAction(UIApplication uiApp)
        {
            UIDocument uiDoc;
            try
            {
                uiDoc = uiApp.ActiveUIDocument;
                switch (_eventAction)
                {
                    case SigmaQuantityExtractionAction.Initialize:
                        // Guards against a repeated Initialize setting up the window twice.
                        if (!modelessWindow.SigmaQuantityExtraction_Initialized)
                        {
                            modelessWindow.SigmaQuantityExtraction_Initialize();
                            SetSelected();
                            modelessWindow.SigmaQuantityExtraction_SetActiveComponent(_eventSigmaProject.ActiveItem);
                        }
                        break;
                    case SigmaQuantityExtractionAction.SetActiveItem:
                        // Falls back to the subscribed project when the queued action carries
                        // none.
                        if (_eventSigmaProject != null)
                        {
                            modelessWindow.SigmaQuantityExtraction_SetActiveComponent(_eventSigmaProject.ActiveItem);
                        }
                        else if (_project != null)
                        {
                            modelessWindow.SigmaQuantityExtraction_SetActiveComponent(_project.ActiveItem);
                        }
                        break;
                    case SigmaQuantityExtractionAction.ApplyValues:
                        ApplyQuantityExtraction();
                        break;
                    case SigmaQuantityExtractionAction.Finalize:
                        try
                        {
                            if (modelessWindow != null)
                            {
                                modelessWindow.Close();
                            }
                        }
                        finally
                        {
                            // A null window is the signal that ends Run's wait after Finalize,
                            // even if Close throws.
                            modelessWindow = null;
                        }
                        break;

                    case SigmaQuantityExtractionAction.HandleException:
                        modelessWindow.ShowMessageAndSendBugReport(_eventException);
                        // Clearing the exception ends ProcessingException, which releases the
                        // background thread's wait and lets ExecuteEvent accept actions again.
                        _eventException = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure inside an action is reported here and not rethrown, so the remaining
                // queued actions are still processed.
                modelessWindow.ShowMessageAndSendBugReport("External Event handler", ex);
            }
        }

        /// <summary>
        /// Get external event name
        /// </summary>
        /// <returns>Name of the external evet</returns>
        public string GetName()
        {
            // Returns a fixed name that identifies this handler to Revit.
            return "SigmaQuantityExtraction external event handler";
        }
        #endregion
    }
}
