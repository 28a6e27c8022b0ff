#region Namespaces
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Windows;

using Sigma;

using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;
#endregion
namespace AlviRia.Sigma.Integrations.Revit2020.SigmaQuantityExtraction
{
    #region External command
    /// <summary>
    /// External command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class SigmaQuantityExtractionCommand : IExternalCommand
    {
        #region Members
        /// <summary>
        /// SigmaQuantityExtraction event handler.
        /// </summary>
        static SigmaQuantityExtractionEventHandler eventHandler = null;

        /// <summary>
        /// Sigma externel event on EventHandler property.
        /// </summary>
        public static SigmaQuantityExtractionEventHandler EventHandler
        {
            get
            {
                // Created lazily and kept for the session, so every command invocation toggles the
                // same window and worker state.
                if (eventHandler == null)
                {
                    eventHandler = new SigmaQuantityExtractionEventHandler();
                }
                return eventHandler;
            }
        }
        #endregion
        #region Implementation of IExternalCommand
        /// <summary>
        /// Implement this method as an external command for Revit.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            try
            {
                EventHandler.TogglePane(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }
        #endregion // Implementation of IExternalCommand
    }
    #endregion // External command

    #region Sigma external event handler
    /// <summary>
    /// Sigma external event handler.
    /// Represents a handler for an event which occurs when external events are raised.
    /// </summary>
    partial class SigmaQuantityExtractionEventHandler : IExternalEventHandler
    {
        #region Private members
        private ISigmaProject _project;
        private ExternalEvent _event;
        private SigmaQuantityExtractionAction _eventAction;
        private Guid _guid = Guid.Empty;

        /// <summary>
        /// SigmaQuantityExtraction UI.
        /// </summary>
        SigmaQuantityExtractionPage modelessWindow = null;

        /// <summary>
        /// List of selected IDs.
        /// </summary>
        ICollection<ElementId> selectedIds = new List<ElementId>();

        /// <summary>
        /// Export Configuration
        /// </summary>
        private ExportConfiguration.ExportConfiguration _config = null;   


        /// <summary>
        /// Polling interval in milliseconds to detect that a project has closed.
        /// </summary>
        int _intervalMs = 200;

        /// <summary>
        /// True while the worker thread is active.
        /// </summary>
        bool _running = false;

        /// <summary>
        /// Set when we detect that we need to check if a Sigma project is running.
        /// </summary>
        bool _checkPage = false;

        /// <summary>
        /// For eventAction = SigmaAction.Initialize the associated Sigma project.
        /// For eventAction = SigmaAction.SetActiveItem the associated Sigma project.
        /// </summary>
        ISigmaProject _eventSigmaProject = null;

        /// <summary>
        /// For eventAction = SigmaAction.Initialize the active Sigma item.
        /// For eventAction = SigmaAction.SetActiveItem the new active item.
        /// </summary>
        ISigmaItem _eventSigmaItem = null;

        /// <summary>
        /// For eventAction = SigmaAction.HandleException the underlying exception.
        /// </summary>
        Exception _eventException = null;
        #endregion
        #region Application event handlers
        /// <summary>
        /// Document closed application event handler. 
        /// Request a stop the the worker thread when the active document closes.
        /// </summary>
        public void application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            // Stop only on a successful close; a close that fails or is cancelled leaves the
            // worker running.
            if (args.Status == RevitAPIEventStatus.Succeeded)
            {
                Stop();
            }
        }

        /// <summary>
        /// Idling application event handler to close the Page after the request.
        /// </summary>
        public void application_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            if (_checkPage)
            {
                // Close previous Sigma QuantityExtraction modeless window
                if (modelessWindow != null)
                {
                    try
                    {
                        modelessWindow.Close();
                    }
                    finally
                    {
                        // Set to null even if Close throws, so the next toggle creates a fresh
                        // window.
                        modelessWindow = null;
                    }
                }
                // Cleared so the window is closed only once per request.
                _checkPage = false;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Toggle the visibility of the Page.
        /// Create it when required. 
        /// Close it the first time we hide it.
        /// </summary>
        public void TogglePane(UIApplication application)
        {
            // First call creates the window and starts the worker. A later call shows a hidden
            // window, and a call on a visible window only asks the worker to stop.
            if (modelessWindow == null)
            {
                // create and show new dockable panel
                modelessWindow = new SigmaQuantityExtractionPage(application);
                modelessWindow.Topmost = true;




                modelessWindow.Show();

                // Start does nothing if there is no active document, so the window can be shown
                // without a worker thread.
                Start(application);
            }
            else if (modelessWindow.Visibility == System.Windows.Visibility.Hidden)
            {
                modelessWindow.Visibility = System.Windows.Visibility.Visible;


            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// Start the worker thread running if it has not been 
        /// started already.
        /// </summary>
        private void Start(UIApplication application)
        {
            if (_event == null)
            {
                // We are going to use these multiple times later so get them once

                UIDocument uiDoc = application.ActiveUIDocument;

                if (uiDoc != null)
                {
                    Document doc = uiDoc.Document;

                    if (doc != null)
                    {

                        // add event handling for Revit.ApplicationIdling to close the Page after the request.
                        _guid = Guid.Empty;
                        // Registered on every successful start. It is needed so the window can be
                        // closed on the Revit thread when the worker ends without initializing.
                        application.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(this.application_Idling);

                        // The storage call receives _guid by reference and may set it; Hide reuses
                        // the same field when saving.
                        var extensibleStorage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);

                        _config = new ExportConfiguration.ExportConfiguration();

                        extensibleStorage.LoadConfig(_config);

                        ExportConfigurationData exportConfigurationData = new ExportConfigurationData(doc, extensibleStorage);

                        // A model with no stored categories is seeded from the categories present
                        // in the model.
                        if (_config.Categories.Count == 0)
                        {
                            exportConfigurationData.PopulateCategoriesFromModel(_config);
                        }

                        modelessWindow.EnableQuantityExtraction(_config, exportConfigurationData);

                        _event = ExternalEvent.Create(this);

                        Thread thread = new Thread(new ThreadStart(Run));

                        thread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Worker thread method implementing the Sigma API loop.
        /// </summary>
        private void Run()
        {
            try
            {
                _project = null;
                _running = true;

                // Polls every _intervalMs until a Revit_Main project subscribes or Stop clears
                // _running. With 200 ms, a project that starts 3 seconds later is picked up after
                // about 15 attempts.
                while (_project == null && _running)
                {
                    Thread.Sleep(_intervalMs);

                    _project = SigmaRevitToolsApplication.Sigma.Subscribe(
                      SigmaConnectorProjectType.Revit_Main,
                      OnProjectNotify, OnProjectNotifyItem);
                }

                // If Stop was called before any project was found, the project is never
                // initialized and no selection or notification handlers are attached, so the
                // finally below has nothing to detach.
                if (_running)
                {
                    ExecuteEvent(
                      SigmaQuantityExtractionAction.Initialize,
                      _project, null, null);

                    // We cannot subscribe to the wpf selection changed while executing an external event (it is not context aware).
                    // We can subscribe to the windows forms selection changed so double hop to SigmaRevitToolsApplication object and event
                    SigmaRevitToolsApplication.SelectionChanged.SelectionChanged += OnSelectionChanged;

                    try
                    {
                        while (_running &&
                          SigmaRevitToolsApplication.Sigma.IsRunning(_project))
                        {
                            Thread.Sleep(_intervalMs);
                        }
                    }
                    finally
                    {
                        // Detach and unsubscribe in the finally block, so a project that closes or
                        // a loop that throws never leaves handlers that call into this instance.
                        SigmaRevitToolsApplication.SelectionChanged.SelectionChanged -= OnSelectionChanged;

                        SigmaRevitToolsApplication.Sigma.Unsubscribe(_project,
                          OnProjectNotify, OnProjectNotifyItem);
                    }
                }

                // Re-enter Revit context and finish our application tasks

                if (modelessWindow.SigmaQuantityExtraction_Initialized)
                {
                    ExecuteEvent(SigmaQuantityExtractionAction.Finalize, null, null, null);

                    // Wait until the finalize has completed so the Page is
                    // shut down before terminating thread

                    while (modelessWindow != null)
                    {
                        Thread.Sleep(_intervalMs);
                    }
                }
                else
                {
                    // We never closed the Page, and will not close it now, since
                    // this thread is the owner.
                    _checkPage = true;
                }
            }
            catch (Exception ex)
            {
                ExecuteEvent(SigmaQuantityExtractionAction.HandleException,
                  null, null, ex);

                // Exception message sent within the UI, so we do not terminate the thread,
                // or remove them from Sigma, until the UI has sent the report.

                while (ProcessingException)
                {
                    Thread.Sleep(_intervalMs);
                }
            }
            finally
            {
                // Clearing _event lets the next Start create a new external event and worker
                // thread; until then Start does nothing, so toggling the window again cannot
                // launch a second loop.
                _event.Dispose();
                _event = null;
                _project = null;
            }
        }

        /// <summary>
        /// Request worker thread to stop.
        /// </summary>
        public void Stop()
        {
            _running = false;
        }

        /// <summary>
        /// Hide the Page.
        /// </summary>
        public void Hide(UIDocument uiDoc)
        {
            // Save exportConfigData when hiding to maintain settings throughout model open.
            SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document).SaveConfig(_config);
            modelessWindow.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Unhide the Page.
        /// </summary>
        public void Unhide()
        {
            modelessWindow.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion
        #region Sigma Notifications
        /// <summary>
        /// Handle an active Sigma project notification.
        /// </summary>
        private void OnProjectNotify(
          object sender,
          ProjectNotifyEventArgs e)
        {
            // A project shutdown ends the monitoring loop in Run, like Stop from the window or a
            // closed document.
            if (e.Notification == SigmaProjectNotification.spnShutdown)
            {
                Stop();
            }
        }

        /// <summary>
        /// Handle an active Sigma item notification.
        /// </summary>
        private void OnProjectNotifyItem(
          object sender,
          ProjectNotifyItemEventArgs e)
        {
            // Only item selection changes are passed on; other item notifications are ignored.
            if (e.Notification == SigmaItemNotification.sinSelected)
            {
                ExecuteEvent(
                  SigmaQuantityExtractionAction.SetActiveItem,
                  e.Project,
                  e.Item, null);
            }
        }
        #endregion
        #region Revit Notifications
        /// <summary>
        /// Handle a Revit selection changed notification
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            SetSelected();
        }

        /// <summary>
        /// Get latest selected elements.
        /// </summary>
        private void SetSelected()
        {
            // The ids are copied now, while the notification is current; SelectedElementInfo later
            // reads only this copy.
            selectedIds.Clear();

            // We cannot wait until execute, since by then the selection is undefined.

            foreach (ElementId id in SigmaRevitToolsApplication.SelectionChanged.SelectedIds)
            {
                selectedIds.Add(id);
            }

            modelessWindow.SigmaQuantityExtraction_SetSelected();
        }

        /// <summary>
        /// Return information about the Revit element selection.
        /// </summary>
        public Autodesk.Revit.DB.ElementId SelectedElementInfo(
          UIApplication uiApp,
          out Autodesk.Revit.DB.Element element)
        {
            ElementId id = null;
            element = null;

            if (selectedIds != null)
            {
                // Zero selected returns null, one returns that element's type id plus the element,
                // and several return InvalidElementId with no element.
                switch (selectedIds.Count)
                {
                    case 0:
                        // No selection yet
                        break;

                    case 1:
                        // A single object selected, so send over the element
                        {
                            UIDocument uidoc = uiApp.ActiveUIDocument;
                            foreach (ElementId tmp in selectedIds)
                            {
                                element = uidoc.Document.GetElement(tmp);
                                // Returns the type id, not the id of the selected instance.
                                id = element.GetTypeId();
                            }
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
        #region Execute Event
        /// <summary>
        /// Worker thread helper method.
        /// Execute the Revit external event to interact with the 
        /// Revit API.
        /// Action end up in the external event Execute method.
        /// </summary>
        public void ExecuteEvent(
          SigmaQuantityExtractionAction action,
          ISigmaProject project,
          ISigmaItem item,
          Exception ex)
        {
            // Only one pending action is stored, so a new request overwrites the fields of one
            // that has not run yet. While an exception is being reported, every other request is
            // dropped.
            if (!ProcessingException && _event != null)
            {
                _eventAction = action;
                _eventSigmaProject = project;
                _eventSigmaItem = item;
                _eventException = ex;

                // Revit will call our Execute method in the other thread

                _event.Raise();

                // Bring the Revit main window forward so Revit runs the raised event promptly
                // while the floating window has focus.
                RevitUtilities.ToggleForegroundWindow(ComponentManager.ApplicationWindow);
            }
        }

        /// <summary>
        /// True if the external event handler is processing
        /// an exception.
        /// </summary>
        bool ProcessingException
        {
            get
            {
                return _eventException != null;
            }
        }

        /// <summary>
        /// Revit external event handler method.
        /// </summary>
        public void Execute(UIApplication uiApp)
        {
            try
            {
                UIDocument uidoc = uiApp.ActiveUIDocument;

                switch (_eventAction)
                {
                    case SigmaQuantityExtractionAction.Initialize:
                        // Guard against running Initialize twice for the same window.
                        if (!modelessWindow.SigmaQuantityExtraction_Initialized)
                        {
                            modelessWindow.SigmaQuantityExtraction_Initialize();
                            SetSelected();
                            modelessWindow.SigmaQuantityExtraction_SetActiveComponent(_eventSigmaProject.ActiveItem);
                        }
                        break;
                    case SigmaQuantityExtractionAction.SetActiveItem:
                        // Prefer the project that sent the notification, and fall back to the
                        // project the worker thread subscribed to.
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
                            // Set to null even if Close throws, so the waiting loop in Run can
                            // always end.
                            modelessWindow = null;
                        }
                        break;

                    case SigmaQuantityExtractionAction.HandleException:
                        modelessWindow.ShowMessageAndSendBugReport(_eventException);
                        // Clearing the exception releases the worker thread waiting in Run and
                        // lets ExecuteEvent accept requests again.
                        _eventException = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures from any action are reported through the window rather than passed back
                // to Revit.
                modelessWindow.ShowMessageAndSendBugReport("External Event handler", ex);
            }
        }

        private void ShowMessage(string msg)
        {
            if (modelessWindow != null)
            {
                modelessWindow.ShowMessage(msg);
            }
            else
            {
                Autodesk.Revit.UI.TaskDialog.Show("Quantity Extraction", msg);
            }
        }

        /// <summary>
        /// Return a name for the external event handler.
        /// </summary>
        public String GetName()
        {
            return "SigmaQuantityExtraction external event handler";
        }
        #endregion // Methods
    }
    #endregion  // Sigma external event handler
}
