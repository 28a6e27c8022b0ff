/*
 * Links a Sigma project connection to a Revit dockable dashboard pane. Revit events (document
 * opened or closed, idling, pane visibility) decide when the pane is shown and when Start launches
 * a worker thread. That thread (Run) polls until Subscribe returns a project, then waits while the
 * project runs, and finally unsubscribes and clears the pane. Requests from the worker thread and
 * from Sigma notifications go through ExecuteEvent. ExecuteEvent stores one action with its
 * arguments in shared fields and raises the external event, so Execute drives the pane on Revit's
 * API thread. The LoadCollectionData overloads, CreateRootItem and CreateSubItems turn key figure
 * arrays and insight view XML into SigmaKeyfigure lists and SigmaItemInsight trees.
 */
using System;
using System.Xml;
using System.Security;
using System.Threading;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections;

using Autodesk.Revit.DB.Events;

using SysIo = System.IO;
using Com = System.Runtime.InteropServices.ComTypes;

using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Data.Sigma;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaDashboard
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using Autodesk.Revit.DB.Events;
    using global::Sigma;

    /// <summary>
    /// Implements IExternalEventHandler, so Revit calls Execute on its API thread whenever the
    /// ExternalEvent created from this instance is raised.
    /// </summary>
    internal class SigmaDashboardEventHandler : IExternalEventHandler
    {
        #region Private Members

        // this private member caches the guid used with Extensible Storage for the document - the active document
        // can change at runtime and we only want the Dashboard to show if explicitly opened for that specific document.

        System.Guid _guid = System.Guid.Empty;


        // The Sigma Dashboard Pane is the control that contains all Dashboard content

        SigmaDashboardPane dockablePane = null;

        // The docking panel has a guid which will be used to uniquely identify the panel within the Revit UI context

        DockablePaneId dpid = new DockablePaneId(new Guid("6FE0ABE7-52F1-4F89-A579-26FBAF629BA8"));

        // Revit external event handler interval (repeating wait) in milliseconds - used to control handling of event actions and idle events

        int _intervalMs = 200;

        // This value signifies that the Dashboard thread is running, and that the new Sigma project has not yet been picked up, when starting

        bool _running = false;

        // This value is set to TRUE on document open, and signifies that dashboard pane state is to be checked (Open/Closed) - FALSE otherwise

        bool _checkPane = false;

        // This value will have the Dashboard reopen if previously active for the document

        bool _dashboardActive = false;

        // Culture specific configuration for numeric parsing of Sigma XML

        System.Globalization.NumberStyles _style = System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands;
        /// <summary>
        /// Together with _style, parses XML numbers with '.' as the decimal point and ',' as the
        /// thousands separator, whatever the user's locale; for example "1,234.5" gives 1234.5.
        /// Exponents and surrounding whitespace are not allowed by _style, so such text fails to
        /// parse.
        /// </summary>
        System.Globalization.CultureInfo _culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

        // The subscribed Sigma project and the Revit external event

        ISigmaProject _project;
        /// <summary>
        /// A new event is created by each Start. Run keeps its own reference and disposes the event
        /// only while it is still the current one. While this is null, ExecuteEvent and Recalculate
        /// do nothing.
        /// </summary>
        ExternalEvent _event;

        // Private members to back up external event calls

        SigmaDashboardAction _eventAction;
        /// <summary>
        /// Together with _eventAction, these fields form the single pending request that Execute
        /// reads. Each ExecuteEvent call overwrites them, so a second call made before Execute runs
        /// replaces the first request.
        /// </summary>
        ISigmaProject _eventSigmaProject = null;
        ISigmaItem _eventSigmaItem = null;
        /// <summary>
        /// Non-null while a HandleException request is waiting. In that state ProcessingException
        /// is true, ExecuteEvent drops new requests, and Run waits until Execute clears the field.
        /// </summary>
        Exception _eventException = null;

        #endregion

        // The Revit ExternalEventHandler object handles both SigmaProject event callbacks and UI thread events which display the Dashboard pane.

        #region Public Methods

        public void RegisterPane(UIControlledApplication application)
        {
            // Registration happens once; later calls keep the first pane instance.
            if (dockablePane == null)
            {
                dockablePane = new SigmaDashboardPane();

                // dpid ties this registration to the later GetDockablePane lookups.
                application.RegisterDockablePane(dpid, "Sigma Dashboard", dockablePane as IDockablePaneProvider);
            }
        }


        // This method is called when a document has been opened. It reads whether the Dashboard was active for the document,
        // so that the Idling event can restore the Dashboard pane state.

        public void application_DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // A failed or cancelled open leaves the previous pane state unchanged.
            if (args.Status == RevitAPIEventStatus.Succeeded)
            {
                // Showing or hiding is deferred to application_Idling, which gets the
                // UIApplication it needs as its sender.
                _checkPane = true;
                // Cleared so the id cached for a previously opened document is not passed on for
                // this one.
                _guid = System.Guid.Empty;

                Document document = args.Document;
                SigmaExtensibleStorage storage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document);

                // Only remembered here; the pane itself is not changed until the next Idling
                // event.
                _dashboardActive = storage.DashboardActive;
            }
        }

        public void application_DockableFrameVisibilityChanged(object sender, Autodesk.Revit.UI.Events.DockableFrameVisibilityChangedEventArgs e)
        {
            // Every dockable frame visibility change queues a request, without filtering by pane.
            // SetDashboardActive then compares only this pane's state. Nothing happens while no
            // worker thread has created _event.
            this.ExecuteEvent(SigmaDashboardAction.VisibilityChanged, this._project, null, null);
        }

        public void application_Idling(object sender, IdlingEventArgs e)
        {
            // The check runs once per document open, and _checkPane is cleared even when no pane
            // was registered.
            if (_checkPane)
            {
                if (dockablePane != null)
                {
                    UIApplication application = sender as UIApplication;

                    DockablePane panel = application.GetDockablePane(dpid);
                    // Brings the pane in line with the stored flag. For example, a stored true
                    // with the pane hidden leads to Show, and a stored false with the pane shown
                    // leads to Hide.
                    if (panel.IsShown() != _dashboardActive)
                    {
                        if (panel.IsShown())
                        {
                            panel.Hide();
                        }
                        else
                        {
                            panel.Show();
                        }
                    }

                    // If the dashboard pane is shown, and we are not running our event handler, start the Sigma Dashboard event handler

                    if (panel.IsShown() && (_running == false))
                    {
                        // The pane is already visible here, so Start is told not to show it again.
                        this.Start(application, false);
                    }
                }

                _checkPane = false;
            }
        }

        public void application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            // Only signals the thread to end; Run then unsubscribes and finalizes on its own
            // thread.
            if (args.Status == RevitAPIEventStatus.Succeeded)
                this.Stop();
        }

        /// <summary>
        /// Flips the dashboard and records the result. With no worker running, it starts one and
        /// shows the pane. Otherwise it hides a shown pane, or shows a hidden one. The final state
        /// is then written to the active document's storage.
        /// </summary>
        public void TogglePane(UIApplication application)
        {
            if (dockablePane != null)
            {
                // Assumed true unless the hide branch below resets it.
                _dashboardActive = true;

                if (_running == true)
                {
                    DockablePane panel = application.GetDockablePane(dpid);

                    if (panel.IsShown())
                    {
                        panel.Hide();

                        this._dashboardActive = false;
                        // Ends Run's loops in the same way Stop does.
                        this._running = false;
                    }
                    else
                    {
                        panel.Show();
                    }
                }
                else
                {
                    // Passing true makes Start show the pane as well.
                    this.Start(application, true);
                }

                UIDocument uiDoc = application.ActiveUIDocument;
                if (uiDoc != null)
                {
                    Document document = uiDoc.Document;
                    if (document != null)
                    {
                        // Written to the same storage whose DashboardActive value
                        // application_DocumentOpened reads back.
                        SigmaExtensibleStorage storage = SigmaRevitToolsApplication.ExtensibleStorage(ref this._guid, document);

                        storage.DashboardActive = _dashboardActive;
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Replaces any existing external event with a new one bound to this handler, then starts a
        /// new Run thread. An older Run thread keeps its captured event; since that no longer
        /// matches _event, it skips its own cleanup.
        /// </summary>
        private void Start(UIApplication application, bool showPane)
        {
            if (_event != null)
            {
                _event.Dispose();
                _event = null;
            }

            _event = ExternalEvent.Create(this);

            // The polling loops run on a separate thread, so their sleeps never block Revit's UI
            // thread.
            Thread thread = new Thread(this.Run);
            thread.Start();

            if (showPane == true && dockablePane != null)
            {
                DockablePane panel = application.GetDockablePane(dpid);
                panel.Show();
            }
        }

        private void Run()
        {
            // Captured so that, if a later Start replaces _event, this thread can tell that its
            // event is no longer current.
            ExternalEvent ownEvent = _event;
            try
            {
                //
                // initialize
                //

                _project = null;
                // Set on this worker thread, so _running turns true only once the thread has
                // begun.
                _running = true;

                // Retries every _intervalMs (200 ms) until Subscribe returns a project or _running
                // is cleared.
                while (_project == null && _running == true)
                {
                    System.Threading.Thread.Sleep(_intervalMs);

                    // OnProjectNotify and OnProjectNotifyItem are registered as callbacks here and
                    // removed by Unsubscribe below.
                    _project = SigmaRevitToolsApplication.Sigma.Subscribe(SigmaConnectorProjectType.sptSigma5D, OnProjectNotify, OnProjectNotifyItem);
                }

                // Skipped when the loop ended on _running before a project was found, so
                // Initialize is never queued without a project.
                if (_running == true)
                {
                    //
                    // project event subscriber loop
                    //
                    ExecuteEvent(SigmaDashboardAction.Initialize, _project, null, null);

                    // Ends on Stop, on the hide branch of TogglePane, on an spnShutdown
                    // notification, or once IsRunning returns false.
                    while (_running == true && SigmaRevitToolsApplication.Sigma.IsRunning(_project))
                    {
                        System.Threading.Thread.Sleep(_intervalMs);
                    }

                    SigmaRevitToolsApplication.Sigma.Unsubscribe(_project, OnProjectNotify, OnProjectNotifyItem);

                    //
                    // finalize
                    //
                    ExecuteEvent(SigmaDashboardAction.Finalize, null, null, null);

                    // Waits for Execute to handle Finalize and clear the tabs before the finally
                    // block disposes the event, unless a new Start has replaced the event.
                    while (dockablePane.HasActiveTabs == true && ReferenceEquals(_event, ownEvent))
                    {
                        System.Threading.Thread.Sleep(_intervalMs);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the loops is passed to Execute for display. ExecuteEvent
                // ignores it if _event is null or another exception is already pending.
                ExecuteEvent(SigmaDashboardAction.HandleException, null, null, ex);

                // Waits until Execute clears _eventException, so the finally block does not
                // dispose the event before the message has been handled.
                while (ProcessingException == true)
                {
                    System.Threading.Thread.Sleep(_intervalMs);
                }
            }
            finally
            {
                // Only this thread's own event is disposed and reset; after a new Start, the event
                // and project belong to the new thread.
                if (ReferenceEquals(_event, ownEvent))
                {
                    // Dispose failures are swallowed so that the reset below still happens.
                    try { _event.Dispose(); } catch { }

                    _event = null;
                    _project = null;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only clears the flag; Run notices it after at most one _intervalMs sleep.
        /// </summary>
        public void Stop()
        {
            _running = false;
        }

        #endregion

        #region Sigma Event Handlers

        /// <summary>
        /// Does no pane work itself; it only queues requests through ExecuteEvent for Execute to
        /// carry out.
        /// </summary>
        private void OnProjectNotify(object sender, ProjectNotifyEventArgs e)
        {
            switch (e.Notification)
            {
                //
                // event cases
                //
                case SigmaProjectNotification.spnRecalculate:
                    // In selected-only mode the selected item is loaded, otherwise the root item,
                    // in the same way as Initialize and Recalculate.
                    if (dockablePane.OnlySelected == true)
                        ExecuteEvent(SigmaDashboardAction.Recalculate, e.Project, _project.SelectedItem, null);
                    else
                        ExecuteEvent(SigmaDashboardAction.Recalculate, e.Project, _project.RootItem, null);
                    break;

                //
                // set running state to false to end event thread
                //
                case SigmaProjectNotification.spnShutdown:
                    Stop();
                    break;
            }
        }

        private void OnProjectNotifyItem(object sender, ProjectNotifyItemEventArgs e)
        {
            switch (e.Notification)
            {
                //
                // event cases
                //
                case SigmaItemNotification.sinSelected:
                    // A selection change matters only in selected-only mode; when the whole tree
                    // is shown it is ignored.
                    if (dockablePane.OnlySelected == true)
                        ExecuteEvent(SigmaDashboardAction.Recalculate, e.Project, e.Item, null);
                    break;
            }
        }

        #endregion

        #region IExternalEventHandler members

        /// <summary>
        /// With invalidate true this queues Recalculate, which reloads the pane with true; with
        /// false it queues LoadCollectionData, which reloads with false. Both use the selected or
        /// root item as the other callers do. Nothing is queued while no event exists.
        /// </summary>
        public void Recalculate(bool invalidate)
        {
            if (_event != null)
            {
                if (invalidate == true)
                {
                    //
                    // execute recalculate within Sigma Dashboard event handler
                    //
                    if (dockablePane.OnlySelected == true)
                        ExecuteEvent(SigmaDashboardAction.Recalculate, _project, _project.SelectedItem, null);
                    else
                        ExecuteEvent(SigmaDashboardAction.Recalculate, _project, _project.RootItem, null);
                }
                else
                {
                    //
                    // execute load collection data within Sigma Dashboard event handler
                    //
                    if (dockablePane.OnlySelected == true)
                        ExecuteEvent(SigmaDashboardAction.LoadCollectionData, _project, _project.SelectedItem, null);
                    else
                        ExecuteEvent(SigmaDashboardAction.LoadCollectionData, _project, _project.RootItem, null);
                }
            }
        }

        /// <summary>
        /// Stores one request and raises the external event. Revit later calls Execute on its API
        /// thread, and Execute reads these same fields.
        /// </summary>
        public void ExecuteEvent(SigmaDashboardAction action, ISigmaProject project, ISigmaItem item, Exception ex)
        {
            // While an exception message is pending, every further request is dropped, including
            // another HandleException.
            if (_event != null && ProcessingException == false)
            {
                _eventAction = action;
                _eventSigmaProject = project;
                _eventSigmaItem = item;
                _eventException = ex;

                _event.Raise();

                // bring revit to front

                RevitUtilities.ToggleForegroundWindow(Autodesk.Windows.ComponentManager.ApplicationWindow);
            }
        }

        bool ProcessingException
        {
            get
            {
                return (_eventException != null) ? true : false;
            }
        }

        /// <summary>
        /// Reads a rectangular key figure table row by row, taking column 1 as Name and column 4 as
        /// Value; other columns are ignored. Array enumeration advances the last dimension fastest,
        /// so column counts from 1 up to columns and then wraps to 1 for the next row. For example,
        /// a 2×5 array yields two key figures, built from [r,0] and [r,3]. With fewer than four
        /// columns the list stays empty.
        /// </summary>
        public List<SigmaKeyfigure> LoadCollectionData(Array keyfigures)
        {
            List<SigmaKeyfigure> values = new List<SigmaKeyfigure>();

            IEnumerator e = keyfigures.GetEnumerator();

            int column = 0;
            string name = null;

            // The length of the last dimension, that is, the number of cells in each row.
            int columns = keyfigures.GetLength(keyfigures.Rank - 1);

            while (e.MoveNext() == true)
            {
                if (column < columns)
                    column++;
                else
                    column = 1;

                switch (column)
                {
                    case 1:
                        // A cell that is not a string becomes null through 'as'.
                        name = e.Current as string;
                        break;

                    case 4:
                        values.Add(new SigmaKeyfigure() { Name = name, Value = e.Current as string });
                        break;
                }
            }

            return values;
        }

        /// <summary>
        /// Builds the insight view tree for the item, writes it as XML into a COM stream, and
        /// parses it into a SigmaItemInsight tree. The result is an expanded wrapper with no root,
        /// whose SubItems hold the parsed top item. headers receives column headers when it is
        /// non-null, and deepestLevel can only increase.
        /// </summary>
        public SigmaItemInsight LoadCollectionData(ISigmaInsightView iv, ISigmaItem item, ref List<string> headers, ref int deepestLevel)
        {
            ISigmaInsightViewTree viewTree = iv.Setup.CreateTree();

            viewTree.Build(item);

            ComStream stream = new ComStream();

            viewTree.SaveToStream(stream.UnderlyingStream as COMSVCSLib.IStream);

            // Rewinds the stream so XmlDocument.Load reads from the start of what SaveToStream
            // wrote.
            stream.Seek(0, SysIo.SeekOrigin.Begin);

            return new SigmaItemInsight(null, true) { SubItems = CreateRootItem(stream, ref headers, ref deepestLevel) };
        }
        
        /// <summary>
        /// Expects the second top-level node to be ViewData and its first child to be an Item. In
        /// that Item, the first child gives the text and CustomFieldDefinition children register
        /// custom field ids. Other elements define fields, and the first nested Item starts the
        /// sub-item list. Any other shape returns a single "No data" item.
        /// </summary>
        private SigmaItemInsight[] CreateRootItem(ComStream stream, ref List<string> headers, ref int deepestLevel)
        {
            XmlDocument document = new XmlDocument();

            document.Load(stream);

            // Skips the first top-level node, expected to be the XML declaration, so ViewData must
            // be the second node.
            XmlNode childA = document.FirstChild.NextSibling;

            if ((childA != null) && (childA.Name == "ViewData"))
            {
                XmlNode childB = childA.FirstChild;

                if ((childB != null) && (childB.Name == "Item"))
                {
                    // ExpandToLevel controls which levels open expanded: the root opens when the
                    // value is above 0, and a sub-item at level n opens when n < ExpandToLevel.
                    // For example, 2 expands the root and level 1 items, but not level 2.
                    // Int32.Parse throws on text that is not an integer.
                    string expandToLevelVal = childB.Attributes["ExpandToLevel"].Value;
                    int expandToLevel = Int32.Parse(expandToLevelVal);

                    XmlNodeList childC = childB.ChildNodes;

                    SigmaItemInsight item = new SigmaItemInsight(null, (expandToLevel > 0)) { Text = childC[0].InnerText };

                    // One header is added per child of this Item, in document order, up to but not
                    // including the first nested Item.
                    if (headers != null)
                        headers.Add(childC[0].Attributes["Header"].Value);

                    for (int i = 1; i < childC.Count; i++)
                    {
                        string childD = childC[i].Name;

                        switch (childD)
                        {
                            case "Item":
                                // The count passed on is the number of children from this position
                                // onward. For example, 6 children with the first Item at index 3
                                // gives 3. CreateSubItems walks them by NextSibling, so every one
                                // of them is expected to be an Item.
                                item.SubItems = CreateSubItems(item, childC[i], (childC.Count - i), 0, expandToLevel, ref deepestLevel);
                                // Ends the loop: the nested Items take up the rest of the
                                // children, and continue skips the header add below.
                                i = childC.Count;
                                continue;

                            case "CustomFieldDefinition":
                                {
                                    // A definition with an empty ID is not registered, so AddValue
                                    // later ignores values carrying that id.
                                    string id = childC[i].Attributes["ID"].Value;
                                    if(String.IsNullOrEmpty(id) == false)
                                        item.CustomFields.Add(new SigmaItemInsightCustomField { Id = id });
                                }
                                break;

                            default:
                                {
                                    // The element name becomes the field name. Sub-items copy
                                    // these names and formats, then match their own child elements
                                    // to them by name.
                                    SigmaItemInsightField field = new SigmaItemInsightField() { Name = childD };

                                    var fieldTypeAttribute = childC[i].Attributes["FieldType"];
                                    if(fieldTypeAttribute != null)
                                    {
                                        string fieldType = fieldTypeAttribute.Value;

                                        // Number fields get two decimals and Quantity fields four.
                                        // Any other or missing FieldType leaves Formatting empty,
                                        // so the raw text is kept.
                                        switch (fieldType)
                                        {
                                            case "Number": field.Formatting = "N2"; break;
                                            case "Quantity": field.Formatting = "N4"; break;
                                        }
                                    }

                                    // For example, a Number value of "1234.5" becomes "1,234.50"
                                    // when the current culture is en-US. If parsing fails, Value
                                    // stays null.
                                    if (String.IsNullOrEmpty(field.Formatting) || childC[i].InnerText == "-")
                                        field.Value = childC[i].InnerText;
                                    else
                                    {
                                        double value;
                                        if (Double.TryParse(childC[i].InnerText, _style, _culture, out value))
                                            field.Value = value.ToString(field.Formatting, System.Globalization.CultureInfo.CurrentCulture);
                                    }
                                    item.Fields.Add(field);
                                }
                                break;
                        }

                        if (headers != null)
                            headers.Add(childC[i].Attributes["Header"].Value);
                    }

                    return new SigmaItemInsight[] { item };
                }
            }

            return new SigmaItemInsight[] { new SigmaItemInsight(null, false) { Text = "No data" } };
        }

        /// <summary>
        /// Reads itemCount consecutive sibling Item nodes, starting at node, and builds one item
        /// each at depth level + 1. Each item starts with the root's field names and formats and
        /// its custom field ids. It then fills values from child elements matched by name, and a
        /// nested Item recurses for the remaining children.
        /// </summary>
        private SigmaItemInsight[] CreateSubItems(SigmaItemInsight root, XmlNode node, int itemCount, int level, int initialNoOfLevels, ref int deepestLevel)
        {
            SigmaItemInsight[] subItems = new SigmaItemInsight[itemCount];

            level++;

            for (int x = 0; x < itemCount; x++)
            {
                XmlNodeList children = node.ChildNodes;

                // root is the top item, not this item's parent, so every level shares the root's
                // columns.
                subItems[x] = new SigmaItemInsight(root, level < initialNoOfLevels) { Text = children[0].InnerText };

                for (int i = 1; i < children.Count; i++)
                {
                    string childB = children[i].Name;

                    switch (childB)
                    {
                        case "Item":
                            subItems[x].SubItems = CreateSubItems(root, children[i], (children.Count - i), level, initialNoOfLevels, ref deepestLevel);
                            // Stops scanning this item's children; the recursive call has already
                            // consumed the nested Items.
                            i = children.Count;
                            break;

                        case "CustomFieldValues":
                            if (children[i].HasChildNodes == true)
                            {
                                XmlNodeList cfValues = children[i].ChildNodes;

                                for (int j = 0; j < cfValues.Count; j++)
                                {
                                    // Each value is stored under its DefinitionId; AddValue
                                    // ignores ids that the root does not define.
                                    subItems[x].CustomFields.AddValue(cfValues[j].Attributes["DefinitionId"].Value, cfValues[j].InnerText);
                                }
                            }
                            break;

                        default:
                            // Elements with no field of that name on the root (compared
                            // case-insensitively) are ignored.
                            int index = subItems[x].FieldIndex(childB);
                            if (index != -1)
                            {
                                if (String.IsNullOrEmpty(subItems[x].Fields[index].Formatting) || children[i].InnerText == "-")
                                    subItems[x].Fields[index].Value = children[i].InnerText;
                                else
                                {
                                    double value;
                                    if (Double.TryParse(children[i].InnerText, _style, _culture, out value))
                                        subItems[x].Fields[index].Value = value.ToString(subItems[x].Fields[index].Formatting, System.Globalization.CultureInfo.CurrentCulture);
                                }
                            }
                            break;
                    }
                }

                // Moves on to the next sibling Item for the next slot.
                node = node.NextSibling;
            }

            // Only ever increases. Nested calls run first, so the deepest leaf level is the value
            // that remains.
            if (level > deepestLevel)
                deepestLevel = level;

            return subItems;
        }

        /// <summary>
        /// Produces one key figure per direct sub-item of root, using its Text as Name and its
        /// RegCostPrice value (or "0") as Value. Deeper levels are not included.
        /// </summary>
        public List<SigmaKeyfigure> LoadCollectionData(SigmaItemInsight root)
        {
            List<SigmaKeyfigure> values = new List<SigmaKeyfigure>();

            foreach (SigmaItemInsight item in root.SubItems)
                values.Add(new SigmaKeyfigure() { Name = item.Text, Value = item.DiagramValue });

            return values;
        }

        /// <summary>
        /// Copies the pane's actual visibility into _dashboardActive and stores it for the active
        /// document, but only when the two differ. Repeated visibility events with no change
        /// therefore write nothing.
        /// </summary>
        private void SetDashboardActive(UIApplication uiApp, UIDocument uiDoc)
        {
            if (uiApp != null && uiDoc != null)
            {
                DockablePane panel = uiApp.GetDockablePane(dpid);

                if (panel.IsShown() != _dashboardActive)
                {
                    _dashboardActive = panel.IsShown();

                    Document document = uiDoc.Document;
                    if (document != null)
                    {
                        SigmaExtensibleStorage storage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, document);
                        storage.DashboardActive = _dashboardActive;
                    }
                }
            }
        }

        /// <summary>
        /// Acts on whichever request is stored in the _event fields when Revit runs the handler.
        /// Exceptions are shown and reported here rather than passed back to Revit.
        /// </summary>
        public void Execute(UIApplication uiApp)
        {
            try
            {
                UIDocument uiDoc = uiApp.ActiveUIDocument;

                switch (_eventAction)
                {
                    //
                    // creates tab per insight view
                    //
                    case SigmaDashboardAction.Initialize:
                    {
                        // A repeated Initialize first clears the tabs left by an earlier project.
                        if (dockablePane.HasActiveTabs == true)
                            dockablePane.SigmaDashboard_Finalize();

                        // Tabs are created per insight view only when Insight is supported;
                        // collection data is loaded in either case.
                        if (AlviRia.Sigma.Integrations.Revit2020.SigmaRevitToolsApplication.SupportedFeatures.Insight == true)
                        {
                            for (int i = 0; i < _project.InsightViews.Count; i++)
                            {
                                dockablePane.SigmaDashboard_InitializeTabItem(_project.InsightViews[i]);
                            }
                        }

                        // Uses _project rather than _eventSigmaProject; when Run queues
                        // Initialize, the two hold the same project.
                        if (dockablePane.OnlySelected == true)
                            dockablePane.SigmaDashboard_LoadCollectionData(_project, _project.SelectedItem, true);
                        else
                            dockablePane.SigmaDashboard_LoadCollectionData(_project, _project.RootItem, true);
                    }
                    break;

                    //
                    // updates the Dashboard chart values
                    //
                    case SigmaDashboardAction.LoadCollectionData:
                        dockablePane.SigmaDashboard_LoadCollectionData(_eventSigmaProject, _eventSigmaItem, false);
                        break;

                    //
                    // no action
                    //
                    case SigmaDashboardAction.SetGraphDataSource:
                        break;

                    //
                    // invokes a recalculation of graph data source
                    //
                    case SigmaDashboardAction.Recalculate:
                        // The same pane call as LoadCollectionData, but with true, matching
                        // Recalculate(true).
                        dockablePane.SigmaDashboard_LoadCollectionData(_eventSigmaProject, _eventSigmaItem, true);
                        break;

                    //
                    // this event handles Dashboard (Pane) visibility changes - programmatically persists this state to Revit
                    //
                    case SigmaDashboardAction.VisibilityChanged:
                        SetDashboardActive(uiApp, uiDoc);
                        break;

                    //
                    // finalizes the Dashboard pane
                    //
                    case SigmaDashboardAction.Finalize:
                        // Clearing the tabs is what ends Run's wait on HasActiveTabs.
                        dockablePane.SigmaDashboard_Finalize();
                        break;

                    //
                    // handles / displays an exception thrown from the Dashboard thread
                    //
                    case SigmaDashboardAction.HandleException:
                    {
                        RevitUtilities.ShowMessageAndSendBugReport("5D Dashboard", string.Format("Revit encountered an unexpected condition:\n\n{0}", _eventException.Message), _eventException);

                        // Clearing this lets Run leave its wait loop and lets ExecuteEvent accept
                        // requests again.
                        _eventException = null;
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                RevitUtilities.ShowMessageAndSendBugReport("5D Dashboard", string.Format("External Event handler encountered an unexpected condition:\n\n{0}", ex.Message), ex);
            }
        }

        public String GetName()
        {
            return "SigmaDashboard external event handler";
        }

        #endregion
    }
}
