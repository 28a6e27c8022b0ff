/*
 * Shows and hides a Revit dockable dashboard pane that displays data from a subscribed Sigma
 * project, and turns Sigma insight-view XML into item trees and key-figure lists. One shared
 * handler holds all pane state. A background thread polls every 200 ms until a project
 * subscription succeeds, waits while the project runs, and then shuts down. Work that must touch
 * Revit or the pane is not done on that thread. Instead, ExecuteEvent records an action in the
 * _event* fields and raises an ExternalEvent, and Execute later runs the action on Revit's API
 * thread. The wanted pane visibility is stored per document in extensible storage, and the first
 * Idling after a document opens applies it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Xml;
using Autodesk.Revit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using AlviRia.Sigma.Connector;
using Sigma;
using Color = System.Windows.Media.Color;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaDashboard
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction around Execute. Any model change
    /// made by the command would have to start its own.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    internal class SigmaDashboardCommand : IExternalCommand
    {
        /// <summary>
        /// Static so that pane state and the background thread outlive a single command invocation.
        /// Every access through EventHandler reaches this one instance.
        /// </summary>
        private static SigmaDashboardEventHandler eventHandler;

        /// <summary>
        /// Each click toggles the pane through the shared handler. Any exception goes to the
        /// RevitUtilities helper, and its Result becomes the command's result.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                SigmaDashboardCommand.EventHandler.TogglePane(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }

        /// <summary>
        /// Created on first access, and every later access returns the same instance.
        /// </summary>
        public static SigmaDashboardEventHandler EventHandler
        {
            get
            {
                if (eventHandler == null)
                    eventHandler = new SigmaDashboardEventHandler();
                return eventHandler;
            }
        }
    }
    /// <summary>
    /// Besides handling the external event, this class owns the pane and the background thread. The
    /// _event* fields form a one-slot mailbox from the thread to Execute.
    /// </summary>
    internal class SigmaDashboardEventHandler : IExternalEventHandler
    {
        // track pane status
        private SigmaDashboardPane dockablePane;
        /// <summary>
        /// The same id is used to register the pane and to look it up with GetDockablePane, so both
        /// must stay identical.
        /// </summary>
        private DockablePaneId dpid = new DockablePaneId(new Guid("6FE0ABE7-52F1-4F89-A579-26FBAF629BA8"));
        // event flow
        private bool _running;
        /// <summary>
        /// One polling interval serves the connect loop, the shutdown wait, the Finalize wait and
        /// the exception wait.
        /// </summary>
        private readonly int _intervalMs = 200;
        /// <summary>
        /// Passed by ref to ExtensibleStorage, which may update it. It is reset to Guid.Empty
        /// whenever a document opens.
        /// </summary>
        private Guid _guid = Guid.Empty;
        /// <summary>
        /// Set by DocumentOpened and consumed by the next Idling, where the pane may legally be
        /// shown or hidden.
        /// </summary>
        private bool _checkPane;
        /// <summary>
        /// The wanted visibility, read from and written back to the document's extensible storage.
        /// </summary>
        private bool _dashboardActive;
        /// <summary>
        /// Numbers in the insight XML are parsed in en-US format and redisplayed in the current
        /// culture. For example, "1,234.5" parses to 1234.5.
        /// </summary>
        private readonly System.Globalization.NumberStyles _style = System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands;
        private readonly System.Globalization.CultureInfo _culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

        /// <summary>
        /// Written by the Run thread and read by notifications, Recalculate and Execute.
        /// </summary>
        private ISigmaProject _project;
        private ExternalEvent _event;
        /// <summary>
        /// The Raise in ExecuteEvent does not queue these values. If a second ExecuteEvent runs
        /// before Revit calls Execute, Execute sees only the latest values.
        /// </summary>
        private SigmaDashboardAction _eventAction;
        private ISigmaProject _eventSigmaProject;
        private ISigmaItem _eventSigmaItem;
        /// <summary>
        /// A non-null value makes ProcessingException true, which blocks ExecuteEvent until Execute
        /// has shown the error and cleared this field.
        /// </summary>
        private Exception _eventException;

        /// <summary>
        /// Repeated calls do nothing because of the null check. Until this has run, TogglePane and
        /// Idling leave the pane alone because dockablePane is null.
        /// </summary>
        public void RegisterPane(UIControlledApplication application)
        {
            if (dockablePane == null)
            {
                dockablePane = new SigmaDashboardPane();
                // register dockable pane with Revit
                application.RegisterDockablePane(dpid, "Sigma Dashboard", (IDockablePaneProvider)dockablePane);
            }
        }
        
        /// <summary>
        /// Only successful opens are handled. The stored flag is read here, but the pane is changed
        /// later in Idling through _checkPane.
        /// </summary>
        public void Application_DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // get dashboard status from the ExtensibleStorage
            if (args.Status == RevitAPIEventStatus.Succeeded)
            {
                _checkPane = true;
                _guid = Guid.Empty;
                var doc = args.Document;
                _dashboardActive = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, doc).DashboardActive;
            }
        }

        /// <summary>
        /// No pane id is checked, so a visibility change of any dockable frame queues
        /// VisibilityChanged. ExecuteEvent ignores it unless an external event exists.
        /// </summary>
        public void Application_DockableFrameVisibilityChanged(object sender, DockableFrameVisibilityChangedEventArgs e)
        {
            ExecuteEvent(SigmaDashboardAction.VisibilityChanged, _project, null, null);
        }

        // only open/close pane on Idling event to fully comply with the Revit API
        public void Application_Idling(object sender, IdlingEventArgs e)
        {
            // Runs once per document open. If the pane's state differs from the stored flag, the
            // pane is flipped. For example, a stored value of true with a hidden pane calls Show.
            // A shown pane with no thread running then starts one without showing it again.
            if (_checkPane)
            {
                if (dockablePane != null)
                {
                    // Revit passes the UIApplication as the sender of Idling, and that is what
                    // makes the pane lookup possible.
                    UIApplication uiApp = sender as UIApplication;
                    DockablePane pane = uiApp.GetDockablePane(dpid);
                    if (pane.IsShown() != _dashboardActive)
                    {
                        if (pane.IsShown())
                            pane.Hide();
                        else
                            pane.Show();
                    }
                    if (pane.IsShown() && !_running)
                        Start(uiApp, false);
                }
                // Cleared even when no pane is registered, so the check does not repeat on every
                // Idling.
                _checkPane = false;
            }
        }

        // stop dashboard when document is closed
        public void Application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            // Stop only clears _running, and the Run thread notices this at its next 200 ms poll.
            if (args.Status == RevitAPIEventStatus.Succeeded)
                Stop();
        }

        /// <summary>
        /// There are three cases. If no thread is running, a thread starts and the pane is shown as
        /// active. If the thread is running and the pane is shown, the pane is hidden, marked
        /// inactive and the thread is told to end. If the thread is running and the pane is hidden,
        /// the pane is shown. The result is then saved to the active document.
        /// </summary>
        public void TogglePane(UIApplication application)
        {
            if (dockablePane != null)
            {
                _dashboardActive = true;
                if (_running)
                {
                    DockablePane pane = application.GetDockablePane(dpid);
                    if (pane.IsShown())
                    {
                        pane.Hide();
                        _dashboardActive = false;
                        // Clearing _running makes Run leave its wait loop, unsubscribe and queue
                        // Finalize.
                        _running = false;
                    }
                    else
                        pane.Show();
                }
                else
                    Start(application, true);

                // store status
                UIDocument uiDoc = application.ActiveUIDocument;
                if (uiDoc != null)
                {
                    Document doc = uiDoc.Document;
                    if (doc != null)
                        SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, doc).DashboardActive = _dashboardActive;
                }
            }
        }

        /// <summary>
        /// Any previous event is replaced. A Run thread still holding the old event sees through
        /// ReferenceEquals that it is no longer current, so it ends its Finalize wait and leaves
        /// the new event undisposed.
        /// </summary>
        private void Start(UIApplication application, bool showPane)
        {
            // renew external event if necessary
            if (_event != null)
            {
                _event.Dispose();
                _event = null;
            }
            _event = ExternalEvent.Create(this);
            // _running is set inside Run rather than here, so for a short time after Start it can
            // still read false.
            Thread t = new Thread(Run);
            t.Start();
            if (showPane && dockablePane != null)
                application.GetDockablePane(dpid).Show();
        }

        private void Run()
        {
            // Captured so that this thread can later tell whether a newer Start has replaced
            // _event.
            ExternalEvent ownEvent = _event;
            try
            {
                _project = null;
                _running = true;

                // try to connect
                while (_project == null && _running)
                {
                    Thread.Sleep(_intervalMs);
                    // Retried every 200 ms until Subscribe returns a project or Stop is called.
                    _project = SigmaRevitToolsApplication.Sigma.Subscribe(SigmaConnectorProjectType.mtProject,
                        OnProjectNotify, OnProjectNotifyItem);
                }

                // If Stop came before any project was found, the thread skips Initialize and
                // Finalize entirely.
                if (_running)
                {
                    // initialize tabs, especially graphs
                    ExecuteEvent(SigmaDashboardAction.Initialize, _project, null, null);

                    // wait for shut down
                    while (_running && SigmaRevitToolsApplication.Sigma.IsRunning(_project))
                        Thread.Sleep(_intervalMs);

                    // Unsubscribing before Finalize stops later notifications from queuing
                    // Recalculate for a finalized pane.
                    SigmaRevitToolsApplication.Sigma.Unsubscribe(_project, OnProjectNotify, OnProjectNotifyItem);

                    ExecuteEvent(SigmaDashboardAction.Finalize, null, null, null);

                    // avoid dead lock
                    while (dockablePane.HasActiveTabs && ReferenceEquals(_event, ownEvent))
                        Thread.Sleep(_intervalMs);
                }
            }
            catch (Exception ex)
            {
                // The thread blocks until Execute shows the error and clears _eventException.
                // Otherwise finally could dispose the event before the error runs.
                ExecuteEvent(SigmaDashboardAction.HandleException, null, null, ex);
                while (this.ProcessingException)
                    Thread.Sleep(this._intervalMs);
            }
            finally
            {
                // Only the thread whose event is still current disposes it and clears the project.
                // A thread replaced by Start leaves the new state alone, and errors from Dispose
                // are ignored.
                if (ReferenceEquals(_event, ownEvent))
                {
                    try
                    {
                        _event.Dispose();
                    }
                    catch { }
                    _event = null;
                    _project = null;
                }
            }
        }

        public void Stop()
        {
            _running = false;
        }

        /// <summary>
        /// Shutdown stops the thread. A recalculation reloads the selected item or the root item,
        /// depending on the pane's OnlySelected setting.
        /// </summary>
        private void OnProjectNotify(object sender, ProjectNotifyEventArgs e)
        {
            switch (e.Notification)
            {
                case SigmaProjectNotification.spnShutdown:
                    Stop();
                    break;
                case SigmaProjectNotification.spnRecalculate:
                    if (dockablePane.OnlySelected)
                        ExecuteEvent(SigmaDashboardAction.Recalculate, e.Project, _project.SelectedItem, null);
                    else
                        ExecuteEvent(SigmaDashboardAction.Recalculate, e.Project, _project.RootItem, null);
                    break;
            }
        }

        private void OnProjectNotifyItem(object sender, ProjectNotifyItemEventArgs e)
        {
            // A selection change matters only while the pane shows just the selected item.
            if ((e.Notification == SigmaItemNotification.sinSelected) && dockablePane.OnlySelected)
                ExecuteEvent(SigmaDashboardAction.Recalculate, e.Project, e.Item, null);
        }

        // recalculate, reload or invalidate collection
        public void Recalculate(bool invalidate)
        {
            if (_event != null)
            {
                if (invalidate)
                {
                    if (dockablePane.OnlySelected)
                        ExecuteEvent(SigmaDashboardAction.Recalculate, _project, _project.SelectedItem, null);
                    else
                        ExecuteEvent(SigmaDashboardAction.Recalculate, _project, _project.RootItem, null);
                }
                else
                {
                    if (dockablePane.OnlySelected)
                        ExecuteEvent(SigmaDashboardAction.LoadCollectionData, _project, _project.SelectedItem, null);
                    else
                        ExecuteEvent(SigmaDashboardAction.LoadCollectionData, _project, _project.RootItem, null);
                }
            }
        }

        /// <summary>
        /// The arguments are stored for Execute, the event is raised, and the Revit main window is
        /// toggled to the foreground. Nothing happens while no event exists or while an exception
        /// is still pending.
        /// </summary>
        public void ExecuteEvent(SigmaDashboardAction action, ISigmaProject project, ISigmaItem item, Exception ex)
        {
            if ((_event != null) && !ProcessingException)
            {
                _eventAction = action;
                _eventSigmaProject = project;
                _eventSigmaItem = item;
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
        /// Walks the array in enumeration order, which is row-major for multidimensional arrays,
        /// and counts the position within each row. The row length is the size of the last
        /// dimension. Column 1 gives the name and column 4 gives the value. For example, rows
        /// {"A",x,y,"10"} and {"B",x,y,"20"} yield A=10 and B=20. Non-string cells become null, and
        /// rows shorter than four columns yield nothing.
        /// </summary>
        public List<SigmaKeyfigure> LoadCollectionData(Array keyfigures)
        {
            List<SigmaKeyfigure> list = new List<SigmaKeyfigure>();
            System.Collections.IEnumerator enumerator = keyfigures.GetEnumerator();
            int i = 0;
            string name = null;
            int rowLength = keyfigures.GetLength(keyfigures.Rank - 1);
            while (enumerator.MoveNext())
            {
                // i cycles from 1 to rowLength. With rowLength 5 the sequence is 1,2,3,4,5,1,2,…
                // so each new row starts again at column 1.
                if (i < rowLength)
                    i++;
                else
                    i = 1;
                switch (i)
                {
                    case 1:
                        name = enumerator.Current as string;
                        break;
                    case 4:
                        list.Add(new SigmaKeyfigure()
                        {
                            Name = name,
                            Value = enumerator.Current as string
                        });
                        break;
                }
            }
            return list;
        }

        #region Insight
        /// <summary>
        /// Builds the insight tree for the item, saves it as XML into a COM stream and parses it.
        /// The result sits under an expanded item with no parent. Header names and the deepest
        /// level reached are added to the ref arguments.
        /// </summary>
        public SigmaItemInsight LoadCollectionData(ISigmaInsightView iv, ISigmaItem item, ref List<string> headers, ref int deepestLevel)
        {
            ISigmaInsightViewTree tree = iv.Setup.CreateTree();
            tree.Build(item);
            AlviRia.Sigma.Connector.ComStream stream = new AlviRia.Sigma.Connector.ComStream();
            tree.SaveToStream(stream.UnderlyingStream as COMSVCSLib.IStream);
            // The stream is rewound because SaveToStream leaves the position at the end, and
            // XmlDocument must read from the start.
            stream.Seek(0, SeekOrigin.Begin);
            return new SigmaItemInsight(null, true)
            {
                SubItems = CreateRootItem(stream, ref headers, ref deepestLevel)
            };
        }

        /// <summary>
        /// The second top-level node must be ViewData, and its first child must be Item. Otherwise
        /// the result is a single collapsed "No data" item. Inside Item, the first child holds the
        /// root text. Later children are field or custom-field definitions up to the first nested
        /// Item, and everything from that Item on is treated as sub-items.
        /// </summary>
        private SigmaItemInsight[] CreateRootItem(AlviRia.Sigma.Connector.ComStream stream, ref List<string> headers, ref int deepestLevel)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            XmlNode node = doc.FirstChild.NextSibling;
            if (node != null && node.Name == "ViewData")
            {
                node = node.FirstChild;
                if (node != null && node.Name == "Item")
                {
                    // Expand to level
                    int expandToLevel = int.Parse(node.Attributes["ExpandToLevel"].Value);
                    XmlNodeList childNodes = node.ChildNodes;

                    SigmaItemInsight root = new SigmaItemInsight(null, expandToLevel > 0)
                    {
                        Text = childNodes[0].InnerText
                    };
                    // The order of headers follows the order of the nodes: the text column first,
                    // then one header for every definition before the first Item.
                    if (headers != null)
                        headers.Add(childNodes[0].Attributes["Header"].Value);
                    for (int i = 1; i < childNodes.Count; i++)
                    {
                        string fieldName = childNodes[i].Name;
                        switch (fieldName)
                        {
                            case "Item":
                                // Every remaining sibling counts as an item, so all definitions
                                // must come before the first Item. For example, with 5 children
                                // and the first Item at i=3, there are 2 sub-items. Setting i and
                                // calling continue ends the loop without adding a header for Item.
                                root.SubItems = CreateSubItems(root, childNodes[i], childNodes.Count - i, 0, expandToLevel, ref deepestLevel);
                                i = childNodes.Count;
                                continue;
                            case "CustomFieldDefinition":
                                string s = childNodes[i].Attributes["ID"].Value;
                                if (!string.IsNullOrEmpty(s))
                                    root.CustomFields.Add(new SigmaItemInsightCustomField() { Id = s });
                                break;
                            default:
                                SigmaItemInsightField field = new SigmaItemInsightField() { Name = fieldName };
                                XmlAttribute typeAttribute = childNodes[i].Attributes["FieldType"];
                                if (typeAttribute != null)
                                {
                                    switch (typeAttribute.Value)
                                    {
                                        case "Quantity":
                                            // Quantity values get four decimals and Number values
                                            // get two. Any other FieldType leaves Formatting
                                            // empty, so the raw text is kept.
                                            field.Formatting = "N4";
                                            break;
                                        case "Number":
                                            field.Formatting = "N2";
                                            break;
                                    }
                                }
                                // A "-" placeholder is kept as text. Text that fails to parse
                                // leaves Value unset.
                                if (string.IsNullOrEmpty(field.Formatting) || (childNodes[i].InnerText == "-"))
                                    field.Value = childNodes[i].InnerText;
                                else
                                {
                                    double value;
                                    // For example, the Number value "1,234.5" becomes 1234.5 and
                                    // is shown as "1,234.50" under an en-US current culture.
                                    if (double.TryParse(childNodes[i].InnerText, _style, _culture, out value))
                                        field.Value = value.ToString(field.Formatting, System.Globalization.CultureInfo.CurrentCulture);
                                }
                                root.Fields.Add(field);
                                break;
                        }
                        if (headers != null)
                            headers.Add(childNodes[i].Attributes["Header"].Value);
                    }
                    return new[] { root };
                }
            }
            return new[] { new SigmaItemInsight(null, false) { Text = "No data" } };
        }

        /// <summary>
        /// Reads itemCount consecutive siblings, starting at node. In each sibling, child 0 is the
        /// text, then come field values and custom values, and any nested Items are read
        /// recursively one level deeper. Every item, at any depth, is built with the same root
        /// argument.
        /// </summary>
        private SigmaItemInsight[] CreateSubItems(SigmaItemInsight root, XmlNode node, int itemCount, int level, int initialNoOfLevels, ref int deepestLevel)
        {
            SigmaItemInsight[] SubItems = new SigmaItemInsight[itemCount];
            level++;
            // For example, with ExpandToLevel 2, level 1 items are created expanded and level 2
            // items are not.
            bool expandSubItems = level < initialNoOfLevels;
            for (int j = 0; j < itemCount; j++)
            {
                XmlNodeList childNodes = node.ChildNodes;
                SubItems[j] = new SigmaItemInsight(root, expandSubItems)
                {
                    Text = childNodes[0].InnerText
                };
                for (int i = 1; i < childNodes.Count; i++)
                {
                    string fieldName = childNodes[i].Name;
                    switch (fieldName)
                    {
                        case "Item":
                            SubItems[j].SubItems = CreateSubItems(root, childNodes[i], childNodes.Count - i, level, initialNoOfLevels, ref deepestLevel);
                            i = childNodes.Count;
                            break;
                        case "CustomFieldValues":
                            if (!childNodes[i].HasChildNodes)
                                continue;
                            XmlNodeList childnodes = childNodes[i].ChildNodes;
                            for (int k = 0; k < childnodes.Count; ++k)
                            {
                                // Each custom value is filed under its DefinitionId attribute.
                                // Empty CustomFieldValues nodes are skipped above.
                                SubItems[j].CustomFields.AddValue(childnodes[k].Attributes["DefinitionId"].Value, childnodes[k].InnerText);
                            }
                            break;
                        default:
                            // A value whose name FieldIndex cannot find returns -1 and is dropped.
                            // Formatting comes from the field that FieldIndex returns.
                            int n = SubItems[j].FieldIndex(fieldName);
                            if (n != -1)
                            {
                                if (string.IsNullOrEmpty(SubItems[j].Fields[n].Formatting) || (childNodes[i].InnerText == "-"))
                                    SubItems[j].Fields[n].Value = childNodes[i].InnerText;
                                else
                                {
                                    double value;
                                    if (double.TryParse(childNodes[i].InnerText, _style, _culture, out value))
                                        SubItems[j].Fields[n].Value = value.ToString(SubItems[j].Fields[n].Formatting, System.Globalization.CultureInfo.CurrentCulture);
                                }
                            }
                            break;
                    }
                }
                // Moves to the next sibling so the next j reads the next item.
                node = node.NextSibling;
            }
            // Records the maximum depth reached. A root with items that have their own items gives
            // 2.
            if (level > deepestLevel)
                deepestLevel = level;
            return SubItems;
        }
        #endregion

        /// <summary>
        /// Creates one key figure per direct sub-item of root, using its text and DiagramValue.
        /// Deeper levels are ignored.
        /// </summary>
        public List<SigmaKeyfigure> LoadCollectionData(SigmaItemInsight root)
        {
            List<SigmaKeyfigure> list = new List<SigmaKeyfigure>();
            foreach (SigmaItemInsight item in root.SubItems)
            {
                list.Add(new SigmaKeyfigure()
                {
                    Name = item.Text,
                    Value = item.DiagramValue
                });
            }
            return list;
        }

        /// <summary>
        /// Writes to storage only when the pane's actual visibility differs from the flag. Repeated
        /// visibility events for an unchanged pane therefore write nothing.
        /// </summary>
        private void SetDashboardActive(UIApplication uiApp, UIDocument uiDoc)
        {
            if ((uiApp != null) && (uiDoc != null))
            {
                DockablePane dPane = uiApp.GetDockablePane(dpid);
                if (dPane.IsShown() != _dashboardActive)
                {
                    _dashboardActive = dPane.IsShown();
                    Document doc = uiDoc.Document;
                    if (doc != null)
                        SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, doc).DashboardActive = _dashboardActive;
                }
            }
        }

        /// <summary>
        /// Revit calls this on its API thread after Raise, and it dispatches on the action stored
        /// last. Exceptions are reported through the bug-report helper and not rethrown, so the
        /// event handler stays usable.
        /// </summary>
        public void Execute(UIApplication uiApp)
        {
            try
            {
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                switch (_eventAction)
                {
                    case SigmaDashboardAction.Initialize:
                        // Initialize clears existing tabs first, then adds one tab per insight
                        // view if Insight is supported. It then loads data with recalculation for
                        // the selected item or the root item.
                        if (dockablePane.HasActiveTabs)
                            dockablePane.SigmaDashboard_Finalize();
                        if (SigmaRevitToolsApplication.SupportedFeatures.Insight)
                        {
                            for (int i = 0; i < _project.InsightViews.Count; i++)
                                dockablePane.SigmaDashboard_InitializeTabItem(_project.InsightViews[i]);
                        }
                        if (dockablePane.OnlySelected)
                            dockablePane.SigmaDashboard_LoadCollectionData(_project, _project.SelectedItem, true);
                        else
                            dockablePane.SigmaDashboard_LoadCollectionData(_project, _project.RootItem, true);
                        break;
                    case SigmaDashboardAction.LoadCollectionData:
                        dockablePane.SigmaDashboard_LoadCollectionData(_eventSigmaProject, _eventSigmaItem, false);
                        break;
                    case SigmaDashboardAction.Recalculate:
                        dockablePane.SigmaDashboard_LoadCollectionData(_eventSigmaProject, _eventSigmaItem, true);
                        break;
                    case SigmaDashboardAction.VisibilityChanged:
                        SetDashboardActive(uiApp, uiDoc);
                        break;
                    case SigmaDashboardAction.Finalize:
                        dockablePane.SigmaDashboard_Finalize();
                        break;
                    case SigmaDashboardAction.HandleException:
                        RevitUtilities.ShowMessageAndSendBugReport("5D Dashboard",
                            string.Format("Revit encountered an unexpected condition:\n\n{0}", _eventException.Message),
                            _eventException);
                        // Clearing the exception lets the Run thread leave its wait and lets
                        // ExecuteEvent accept actions again.
                        _eventException = null;
                        break;
                    case SigmaDashboardAction.SetGraphDataSource:
                        break;
                }
            }
            catch (Exception ex)
            {
                RevitUtilities.ShowMessageAndSendBugReport("5D Dashboard",
                    string.Format("External Event handler encountered an unexpected condition:\n\n{0}", ex.Message), ex);
            }
        }

        public string GetName()
        {
            return "SigmaDashboard external event handler";
        }
    }

    /// <summary>
    /// The constructor sets only InsightView. The row, splitter and panel properties stay null
    /// until something assigns them.
    /// </summary>
    public class SigmaInsightTab
    {
        public ISigmaInsightView InsightView { get; set; }
        public RowDefinition ChartRow { get; set; }
        public GridSplitter GridSplitter { get; set; }
        public StackPanel PanelButton { get; set; }
        public StackPanel PanelChart { get; set; }

        public SigmaInsightTab(ISigmaInsightView insightView)
        {
            InsightView = insightView;
        }
    }
}
