/*
 * Runs a modeless type-coding window inside Revit, linking a background polling thread to Revit's
 * API thread through an ExternalEvent. TogglePane creates the window, and Start loads the export
 * configuration from extensible storage, creates the external event and starts Run on a worker
 * thread. Run subscribes to the open projects and then polls every _intervalMs. It posts requests
 * by storing them in the _event* fields and raising the event, and Revit later runs Execute, which
 * switches on _eventAction to build tree views, write or clear cost-reference parameters, change
 * visibility, track the selection, and finally save settings and close the window. Stop only
 * clears _running, so shutdown then passes through IsRunning, the Finalize request and
 * modelessWindow becoming null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using Ralvavan.Windows.Forms;

using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Model.Data;

using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaTypeCoding {
    /// <summary>
    /// Revit calls Execute on its API thread each time _event is raised. The model and view edits
    /// made through Execute therefore happen inside a valid API context, while Run only queues
    /// requests.
    /// </summary>
    internal class SigmaTypeCodingEventHandler : IExternalEventHandler {

        /// <summary>
        /// Subscribed in Start. When Run's exception path sets _checkPage, the next Idling call
        /// closes the window on Revit's UI thread. The finally clears the reference even if Close
        /// throws, so a later TogglePane builds a new window instead of reusing a closed one.
        /// </summary>
        public void application_Idling(object sender, IdlingEventArgs e) {
            if (_checkPage) {
                if (this.modelessWindow != null) {
                    try {
                        this.modelessWindow.Close();
                    }
                    finally {
                        this.modelessWindow = null;
                    }
                }
                _checkPage = false;
            }
        }
        /// <summary>
        /// Only a close that succeeded stops the worker. Stop just clears the flag, and Run sees it
        /// on its next poll, queues Finalize and waits for the window to be released.
        /// </summary>
        public void application_DocumentClosed(object sender, DocumentClosedEventArgs args) {
            if (args.Status == RevitAPIEventStatus.Succeeded) {
                this.Stop();
            }
        }

        /// <summary>
        /// Handles three states. With no window it creates one, shows it topmost and calls Start;
        /// with a hidden window it unhides it; with a visible window it calls Stop, which ends with
        /// Execute's Finalize closing the window. The window must be assigned before Start, because
        /// Start configures it.
        /// </summary>
        public void TogglePane(UIApplication application) {
            if (this.modelessWindow == null) {
                this.modelessWindow = new SigmaTypeCodingPage(application.ActiveUIDocument, linkSigmaField);
                this.modelessWindow.Topmost = true;
                this.modelessWindow.Show();
                this.Start(application);
            }
            else if (this.modelessWindow.Visibility == Visibility.Hidden) {
                this.modelessWindow.SigmaTypeCoding_UnhideWindow();
            }
            else {
                this.Stop();
            }
        }

        /// <summary>
        /// Returns the existing key when this file is already registered, so repeated Initialize or
        /// Subscribe calls for one file share a single key. Otherwise it stores a new TypeCodingLib
        /// under a fresh UniqueKey, using the handler's default linkSigmaField and true in the slot
        /// that other calls fill from UpdateAfterExport.
        /// </summary>
        private string AddLibraryToExtensibleStorage(TypeCodingLibCollection _typeCodingLibs, string filename) {
            string key = _typeCodingLibs.GetKeyForValue(filename);
            if (key == null) {
                key = _typeCodingLibs.UniqueKey;
                _typeCodingLibs[key] = new TypeCodingLib(filename, linkSigmaField, true);
            }
            return key;
        }
        /// <summary>
        /// Guarded by _event being null, so calling it again while a worker is alive does nothing.
        /// It also does nothing without an active UI document and document. _guid is reset and
        /// passed by ref so the storage call can set it; every later ExtensibleStorage call passes
        /// the same field.
        /// </summary>
        private void Start(UIApplication application) {
            if (this._event == null) {
                UIDocument uiDoc = application.ActiveUIDocument;
                if (uiDoc != null) {
                    Document doc = uiDoc.Document;
                    if (doc != null) {
                        application.Idling += new EventHandler<IdlingEventArgs>(application_Idling);
                        _guid = Guid.Empty;
                        SigmaExtensibleStorage extensibleStorage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
                        this._config = new ExportConfiguration.ExportConfiguration();
                        extensibleStorage.LoadConfig(this._config);
                        ExportConfigurationData exportConfigurationData = new ExportConfigurationData(doc, extensibleStorage);
                        // A stored configuration with no categories is filled from the model's own
                        // categories before the window receives it.
                        if (_config.Categories.Count == 0) {
                            exportConfigurationData.PopulateCategoriesFromModel(_config);
                        }

                        this.modelessWindow.EnableInstanceCoding(_config, exportConfigurationData);
                        this.modelessWindow.SigmaTypeCoding_HideElements = extensibleStorage.HideElements;
                        this.modelessWindow.SigmaTypeCoding_ReflectInTreeview = extensibleStorage.ReflectInTreeview;
                        // The event has to exist before the thread starts, because ExecuteEvent
                        // silently drops requests while _event is null, and Run's first step is to
                        // queue Initialize.
                        _event = ExternalEvent.Create(this);
                        Thread t = new Thread(Run);
                        t.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Worker thread body. It runs in this order: subscribe, queue Initialize, poll,
        /// unsubscribe, queue Finalize, then wait for the window to be released. Any exception
        /// instead queues HandleException, waits for it to be handled and flags the window for
        /// Idling to close. In every case the finally disposes and nulls _event, which lets Start
        /// run again.
        /// </summary>
        private void Run() {
            try {
                // _projects is refilled on Revit's thread when Execute handles Initialize. The
                // worker only collects the projects here.
                _projects.Clear();
                _running = true;

                List<global::Sigma.ISigmaProject> projects = new List<global::Sigma.ISigmaProject>();
                foreach (global::Sigma.ISigmaProject project in SigmaRevitToolsApplication.Sigma.Projects) {
                    // Only projects whose subscription succeeds are passed on to Initialize. A
                    // failed subscription leaves that project out of the tree view and out of
                    // _projects.
                    if (SigmaRevitToolsApplication.Sigma.Subscribe(project, SigmaConnectorProjectType.SigmaConnectorProjectType_5dApplication,
                            OnProjectNotify, OnProjectNotifyItem)) {
                        projects.Add(project);
                    }
                }

                // This only queues the request; the tree views are built later when Revit calls
                // Execute.
                ExecuteEvent(SigmaTypeCodingAction.Initialize, projects, null, null, null);

                SigmaRevitToolsApplication.SelectionChanged.SelectionChanged += new EventHandler(OnSelectionChanged);

                global::Sigma.ISigmaProject activeProject = SigmaRevitToolsApplication.Sigma.ActiveProject;
                try {
                    while (IsRunning) {
                        // While the window reports it is not initialised, a change of the active
                        // project queues a Subscribe request. Comparing with the last seen project
                        // keeps an unchanged project from queuing the request again on each 200 ms
                        // poll.
                        if (!modelessWindow.SigmaTypeCoding_Initialized && activeProject != SigmaRevitToolsApplication.Sigma.ActiveProject) {
                            activeProject = SigmaRevitToolsApplication.Sigma.ActiveProject;
                            ExecuteEvent(SigmaTypeCodingAction.Subscribe, null, null, null, null);
                        }
                        Thread.Sleep(_intervalMs);
                    }
                }
                finally {
                    // Removing a newly created delegate works because delegates compare equal by
                    // target and method. Every project in _projects is unsubscribed, including
                    // those added later by Subscribe or ApplyTracking.
                    SigmaRevitToolsApplication.SelectionChanged.SelectionChanged -= new EventHandler(OnSelectionChanged);

                    foreach (KeyValuePair<string, global::Sigma.ISigmaProject> kvp in _projects) {
                        SigmaRevitToolsApplication.Sigma.Unsubscribe(kvp.Value, OnProjectNotify, OnProjectNotifyItem);
                    }
                }

                // Waiting until Execute's Finalize has nulled modelessWindow keeps the finally
                // from disposing and nulling _event before Revit has serviced the Finalize
                // request.
                ExecuteEvent(SigmaTypeCodingAction.Finalize, null, null, null, null);

                while (this.modelessWindow != null) {
                    Thread.Sleep(_intervalMs);
                }
            }
            catch (Exception ex) {
                ExecuteEvent(SigmaTypeCodingAction.HandleException, null, null, null, ex);
                while (ProcessingException) {
                    Thread.Sleep(_intervalMs);
                }
                _checkPage = true;
            }
            finally {
                _projects.Clear();
                _event.Dispose();
                _event = null;
            }
        }

        /// <summary>
        /// Besides the flag, it checks every subscribed project with Sigma.IsRunning. The first
        /// project that is no longer running calls Stop and ends the loop. With _projects empty,
        /// the result is just _running.
        /// </summary>
        private bool IsRunning {
            get {
                if (_running) {
                    // check the projects are still subscribed, to detect crashes in Sigma that we didn't manage to find any other way

                    foreach (KeyValuePair<string, global::Sigma.ISigmaProject> kvp in _projects) {
                        if (!SigmaRevitToolsApplication.Sigma.IsRunning(kvp.Value)) {
                            this.Stop();
                            return false;
                        }
                    }
                }
                return _running;
            }
        }
        /// <summary>
        /// True from the event's creation in Start until Run's finally disposes it. TogglePane and
        /// Start rely on this to tell whether a worker is still alive.
        /// </summary>
        public bool IsActive {
            get { return _event != null; }
        }
        /// <summary>
        /// Does not wait or close anything. Run notices within one polling interval and performs
        /// the shutdown sequence itself.
        /// </summary>
        public void Stop() {
            _running = false;
        }

        /// <summary>
        /// Saves the configuration to extensible storage and hides the window while the worker
        /// keeps running. Unhide and TogglePane's hidden branch bring the window back.
        /// </summary>
        public void Hide(UIDocument uiDoc) {
            SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document).SaveConfig(_config);
            this.modelessWindow.Visibility = Visibility.Hidden;
        }
        public void Unhide() {
            this.modelessWindow.SigmaTypeCoding_UnhideWindow();
        }

        /// <summary>
        /// Deactivate queues a Subscribe request so Execute registers whichever project is now
        /// active. Shutdown stops the worker, which then unsubscribes everything and finalises.
        /// </summary>
        private void OnProjectNotify(object sender, ProjectNotifyEventArgs e) {
            switch (e.Notification) {
                case global::Sigma.SigmaProjectNotification.spnDeactivate: {
                        ExecuteEvent(SigmaTypeCodingAction.Subscribe, null, null, null, null);
                        break;
                    }
                case global::Sigma.SigmaProjectNotification.spnShutdown: {
                        Stop();
                        break;
                    }
            }
        }
        private void OnProjectNotifyItem(object sender, ProjectNotifyItemEventArgs e) {
        }
        private void OnSelectionChanged(object sender, EventArgs e) {
            SetSelected();
        }

        /// <summary>
        /// Copies the current selection into selectedIds, clearing the list first so ids that are
        /// no longer selected drop out. It then refreshes the window and, when ReflectInTreeview is
        /// set, moves the tree selection to the matching library item. It is called from the
        /// selection event and from Execute's Initialize and Subscribe cases.
        /// </summary>
        private void SetSelected() {
            selectedIds.Clear();
            foreach (ElementId elementId in SigmaRevitToolsApplication.SelectionChanged.SelectedIds) {
                selectedIds.Add(elementId);
            }
            modelessWindow.SigmaTypeCoding_SetSelected();
            if (modelessWindow.SigmaTypeCoding_ReflectInTreeview) {
                ApplyTracking(SigmaRevitToolsApplication.SelectionChanged.ActiveUIDocument);
            }
        }

        /// <summary>
        /// Classifies the selection by its type codes. With nothing selected the result is Empty.
        /// Codes [X, X] give Unique, with the first element's library key and code returned. Codes
        /// [X, Y] give All, with uniqueTypeCode left at X. Any mix of coded and uncoded elements,
        /// such as [X, ""] or ["", X], gives Some and stops the scan. Codes ["", ""] give None,
        /// with uniqueTypeCode set to the empty string.
        /// </summary>
        public SigmaTypeCodingSelected IsSelectedTypeCoded(UIDocument uiDoc, out string uniqueLibraryKey, out string uniqueTypeCode) {
            uniqueLibraryKey = null;
            uniqueTypeCode = null;
            if (selectedIds == null || selectedIds.Count == 0) {
                return SigmaTypeCodingSelected.Empty;
            }
            else {
                SigmaTypeCodingSelected result = SigmaTypeCodingSelected.None;
                foreach (ElementId elementId in selectedIds) {
                    Element element = uiDoc.Document.GetElement(elementId);
                    // The second argument tells LibraryKey whether an element-level cost reference
                    // parameter is configured.
                    string libraryKey = RevitUtilities.LibraryKey(element,
                        _config.ElementCostReferenceParameter != null && !string.IsNullOrEmpty(_config.ElementCostReferenceParameter.Value));
                    string typeCode = RevitUtilities.TypeCode(element, _config.ObjectTypeCostReferenceParameter, _config.ElementCostReferenceParameter);
                    if (string.IsNullOrEmpty(typeCode)) {
                        if (!string.IsNullOrEmpty(uniqueTypeCode)) {
                            result = SigmaTypeCodingSelected.Some;
                            break;
                        }
                        // The empty string records that an uncoded element has been seen. A later
                        // coded element then differs from it and produces Some.
                        uniqueTypeCode = string.Empty;
                    }
                    else {
                        if (uniqueTypeCode == null) {
                            uniqueLibraryKey = libraryKey;
                            uniqueTypeCode = typeCode;
                            result = SigmaTypeCodingSelected.Unique;
                        }
                        else if (typeCode != uniqueTypeCode) {
                            if (uniqueTypeCode == string.Empty) {
                                result = SigmaTypeCodingSelected.Some;
                                break;
                            }
                            else {
                                result = SigmaTypeCodingSelected.All;
                            }
                        }
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Builds the summary text for the selection. The returned id is the type shared by every
        /// selected element that has a type. It is InvalidElementId when the types differ, and null
        /// when nothing is selected or no element had a type. The names come from the first family,
        /// type and element found, each followed by a count of the rest.
        /// </summary>
        public ElementId SelectedElementInfo(UIDocument uiDoc, out string familyName, out string objectTypeName, out string elementName, out Element firstElement) {
            ElementId selectedTypeId = null;
            firstElement = null;
            if (selectedIds == null || selectedIds.Count == 0) {
                familyName = "-";
                objectTypeName = "-";
                elementName = "<no elements selected>";
                return selectedTypeId;
            }
            else {
                List<string> familyNames = new List<string>();
                List<ElementType> objectTypeNames = new List<ElementType>();
                familyName = string.Empty;
                objectTypeName = string.Empty;
                elementName = string.Empty;
                foreach (ElementId elementId in selectedIds) {
                    Element element = uiDoc.Document.GetElement(elementId);
                    // The name is requested from each element in turn until one returns a
                    // non-empty name. firstElement is the element that supplied it, or the last
                    // one tried if none did.
                    if (string.IsNullOrEmpty(elementName)) {
                        elementName = RevitUtilities.GetElementName(element, _config.TextFieldParameter);
                        firstElement = element;
                    }
                    ElementId typeId = element.GetTypeId();
                    ElementType type = element.Document.GetElement(typeId) as ElementType;
                    if (type != null) {
                        if (!string.IsNullOrEmpty(type.FamilyName)) {
                            if (string.IsNullOrEmpty(familyName)) {
                                familyName = type.FamilyName;
                            }
                            if (!familyNames.Contains(type.FamilyName)) {
                                familyNames.Add(type.FamilyName);
                            }
                        }
                        if (string.IsNullOrEmpty(objectTypeName)) {
                            objectTypeName = type.Name;
                        }
                        if (!objectTypeNames.Contains(type)) {
                            objectTypeNames.Add(type);
                        }
                        if (selectedTypeId == null) {
                            selectedTypeId = typeId;
                        }
                        else if (selectedTypeId != typeId) {
                            selectedTypeId = ElementId.InvalidElementId;
                        }
                    }
                }

                // Distinct names are counted. For example, four distinct families starting with
                // "A" give "A (and 3 more families)", and two give "A (and one more family)".
                if (familyNames.Count == 2) {
                    familyName = familyName + " (and one more family)";
                }
                else if (familyNames.Count > 2) {
                    int len = familyNames.Count - 1;
                    familyName = familyName + string.Format(" (and {0} more families)", len.ToString());
                }

                if (objectTypeNames.Count == 2) {
                    objectTypeName = objectTypeName + " (and one more type)";
                }
                else if (objectTypeNames.Count > 2) {
                    int len = objectTypeNames.Count - 1;
                    objectTypeName = objectTypeName + string.Format(" (and {0} more types)", len.ToString());
                }

                // The element count uses every selected id, including elements that had no type.
                if (selectedIds.Count == 2) {
                    elementName = elementName + " (and one more element)";
                }
                else if (selectedIds.Count > 2) {
                    int len = selectedIds.Count - 1;
                    elementName = elementName + string.Format(" (and {0} more elements)", len.ToString());
                }

                return selectedTypeId;
            }
        }

        /// <summary>
        /// Writes the library node's Link code to one element. With inst set, the code goes to the
        /// element's cost reference parameter. Otherwise it goes to the type's parameter, and the
        /// element's own code is cleared. The library parameter is written only when it exists and
        /// LibraryKey is non-empty. The method returns false when Link is empty or the target
        /// parameter is missing, and the caller then rolls back the whole batch.
        /// </summary>
        private bool ApplyTypeCodingToElement(Element element, SigmaElement sigmaElement, bool inst) {
            bool anyChanges = false;
            string typeCode = sigmaElement.Link;
            if (typeCode != null && typeCode != "") {
                // Parameters are first copied into property tables by name, edited there, and then
                // written back by SetParameterValuesFromProperties, which only changes values that
                // differ.
                PropertyTable ep = new PropertyTable("Element");
                RevitUtilities.CollectParameters(element.Parameters, ep);
                ElementType type = element.Document.GetElement(element.GetTypeId()) as ElementType;
                PropertyTable tp = new PropertyTable("ObjectType");
                if (type != null) {
                    RevitUtilities.CollectParameters(type.Parameters, tp);
                }

                bool elementChanged = false;
                bool typeChanged = false;
                if (inst) {
                    if (ep.Properties.Contains(_config.ElementCostReferenceParameter.Value)) {
                        ep[_config.ElementCostReferenceParameter.Value] = typeCode;
                        if (ep.Properties.Contains(RevitUtilities.ElementSigmaLibraryParameterName) && !String.IsNullOrEmpty(sigmaElement.LibraryKey)) {
                            ep[RevitUtilities.ElementSigmaLibraryParameterName] = sigmaElement.LibraryKey;
                        }
                        elementChanged = true;
                    }
                }
                else {
                    if (tp.Properties.Contains(_config.ObjectTypeCostReferenceParameter.Value)) {
                        tp[_config.ObjectTypeCostReferenceParameter.Value] = typeCode;
                        if (tp.Properties.Contains(RevitUtilities.ObjectTypeSigmaLibraryParameterName) && !String.IsNullOrEmpty(sigmaElement.LibraryKey)) {
                            tp[RevitUtilities.ObjectTypeSigmaLibraryParameterName] = sigmaElement.LibraryKey;
                        }
                        typeChanged = true;

                        // For type-level coding, an existing instance-level code on this element
                        // is blanked in the same write.
                        if (_config.ElementCostReferenceParameter != null && !String.IsNullOrEmpty(_config.ElementCostReferenceParameter.Value)
                            && ep.Properties.Contains(_config.ElementCostReferenceParameter.Value)) {
                            ep[_config.ElementCostReferenceParameter.Value] = "";
                            elementChanged = true;
                        }
                    }
                }

                if (elementChanged) {
                    SetParameterValuesFromProperties(element.Parameters, ep);
                    anyChanges = true;
                }
                if (typeChanged) {
                    SetParameterValuesFromProperties(type.Parameters, tp);
                    anyChanges = true;
                }
            }
            return anyChanges;
        }
        /// <summary>
        /// Clears the element-level code and library values when those parameters are configured
        /// and present. It then clears the type-level ones, which are shared by every instance of
        /// that type. The type's table is written back even when neither type parameter was found.
        /// </summary>
        private void RemoveTypeCodingFromElement(Element element) {
            if (_config.ElementCostReferenceParameter != null && !String.IsNullOrEmpty(_config.ElementCostReferenceParameter.Value)) {
                PropertyTable ep = new PropertyTable("Element");
                RevitUtilities.CollectParameters(element.Parameters, ep);
                if (ep.Properties.Contains(_config.ElementCostReferenceParameter.Value)) {
                    ep[_config.ElementCostReferenceParameter.Value] = "";
                    if (ep.Properties.Contains(RevitUtilities.ElementSigmaLibraryParameterName)) {
                        ep[RevitUtilities.ElementSigmaLibraryParameterName] = "";
                    }
                    SetParameterValuesFromProperties(element.Parameters, ep);
                }
            }
            ElementType type = element.Document.GetElement(element.GetTypeId()) as ElementType;
            if (type != null) {
                PropertyTable tp = new PropertyTable("ObjectType");
                RevitUtilities.CollectParameters(type.Parameters, tp);
                if (tp.Properties.Contains(_config.ObjectTypeCostReferenceParameter.Value)) {
                    tp[_config.ObjectTypeCostReferenceParameter.Value] = "";
                }
                if (tp.Properties.Contains(RevitUtilities.ObjectTypeSigmaLibraryParameterName)) {
                    tp[RevitUtilities.ObjectTypeSigmaLibraryParameterName] = "";
                }
                SetParameterValuesFromProperties(type.Parameters, tp);
            }
        }

        /// <summary>
        /// Skips read-only parameters and names missing from the table, where the lookup gives
        /// null. A bool is stored as 1 or 0 through the integer setter. Other values are treated as
        /// strings: String-storage parameters are compared with AsString, and every other storage
        /// type is compared and set through its formatted value string. Writing only on a
        /// difference avoids touching unchanged parameters.
        /// </summary>
        private void SetParameterValuesFromProperties(ParameterSet parameters, PropertyTable propertyTable) {
            foreach (Parameter parameter in parameters) {
                if (!parameter.IsReadOnly) {
                    object pvalue = propertyTable[parameter.Definition.Name];
                    if (pvalue != null) {
                        if (pvalue is bool) {
                            int newValue = (bool)pvalue ? 1 : 0;
                            if (newValue != parameter.AsInteger()) parameter.Set(newValue);
                        }
                        else {
                            string newValue = (string)pvalue;
                            switch (parameter.StorageType) {
                                case StorageType.String: {
                                        if (parameter.AsString() != newValue) parameter.Set(newValue);
                                        break;
                                    }
                                default: {
                                        if (parameter.AsValueString() != newValue) parameter.SetValueString(newValue);
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs every selected element in one transaction. For RemoveCoding, anyChanges always
        /// stays true. For ApplyCoding, the first element that cannot be coded stops the loop and
        /// rolls back all earlier writes, so a batch is committed whole or not at all. When
        /// HideElements is set, the view is updated in the same transaction. Exceptions roll back
        /// and rethrow to Execute, which reports them.
        /// </summary>
        private void ApplyTypeCoding(UIDocument uiDoc, bool inst) {
            Transaction transaction = new Transaction(uiDoc.Document, "Apply Type Coding");
            transaction.Start();
            try {
                bool anyChanges = true;
                foreach (ElementId elementId in selectedIds) {
                    Element element = uiDoc.Document.GetElement(elementId);
                    if (_eventAction == SigmaTypeCodingAction.RemoveCoding) {
                        RemoveTypeCodingFromElement(element);
                    }
                    else if (!ApplyTypeCodingToElement(element, _eventSigmaElement, inst)) {
                        anyChanges = false;
                        break;
                    }
                }
                if (anyChanges) {
                    if (modelessWindow.SigmaTypeCoding_HideElements) {
                        Document doc = uiDoc.Document;
                        View view = doc.ActiveView;
                        if (_eventAction == SigmaTypeCodingAction.RemoveCoding) {
                            // Removing coding unhides the selected elements and applying it hides
                            // them, which matches the state ApplyVisibility produces for
                            // type-coded elements.
                            view.UnhideElements(selectedIds);
                        }
                        else {
                            view.HideElements(selectedIds);
                        }
                        uiDoc.RefreshActiveView();
                    }
                    transaction.Commit();
                    string msg = (_eventAction == SigmaTypeCodingAction.RemoveCoding) ? "Removed Type Coding from {0} element(s)." : "Applied Type Coding to {0} element(s).";
                    modelessWindow.ShowMessage(String.Format(msg, selectedIds.Count.ToString()));
                }
                else {
                    transaction.RollBack();
                    modelessWindow.ShowMessage("No Type Coding information is present in the selected library node.");
                }
            }
            catch (Exception) {
                transaction.RollBack();
                throw;
            }
        }
        /// <summary>
        /// Combining the element-type and non-type filters collects every element in the document.
        /// Only elements that are type coded, can be hidden in the active view and are not already
        /// in the requested state are changed, in one call. The caller must have a transaction
        /// open, which Execute's SetVisibity case provides.
        /// </summary>
        public void ApplyVisibility(UIDocument uiDoc, bool hide) {
            Document doc = uiDoc.Document;
            View view = doc.ActiveView;
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(false), new ElementIsElementTypeFilter(true)));

            ICollection<ElementId> toChange = new List<ElementId>();
            foreach (Element elem in collector) {
                if (elem.IsHidden(view) != hide) {
                    if (RevitUtilities.IsTypeCoded(elem, _config.ObjectTypeCostReferenceParameter, _config.ElementCostReferenceParameter)) {
                        if (elem.CanBeHidden(view)) {
                            toChange.Add(elem.Id);
                        }
                    }
                }
            }

            if (toChange.Count > 0) {
                if (hide) {
                    view.HideElements(toChange);
                }
                else {
                    view.UnhideElements(toChange);
                }
                uiDoc.RefreshActiveView();
            }
        }

        /// <summary>
        /// Finds the first selected element with a type code whose item exists in its library,
        /// selects that item in the tree and returns. If no element matches, the tree selection is
        /// cleared with nulls. A library not yet in _projects is opened and subscribed here. If
        /// subscribing fails, that element is skipped; otherwise the library is added to the tree
        /// and _projects, and an AddParameters request is queued.
        /// </summary>
        private void ApplyTracking(UIDocument uiDoc) {
            foreach (ElementId elementId in selectedIds) {
                Element element = uiDoc.Document.GetElement(elementId);
                string libraryKey = RevitUtilities.LibraryKey(element, _config.ElementCostReferenceParameter != null && !string.IsNullOrEmpty(_config.ElementCostReferenceParameter.Value));
                string typeCode = RevitUtilities.TypeCode(element, _config.ObjectTypeCostReferenceParameter, _config.ElementCostReferenceParameter);
                if (typeCode != "") {
                    TypeCodingLib typeCodingLib = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document).TypeCodingLibs[libraryKey];
                    global::Sigma.ISigmaProject project;
                    if (_projects.ContainsKey(libraryKey)) {
                        project = _projects[libraryKey];
                    }
                    else {
                        project = SigmaRevitToolsApplication.Sigma.OpenProject(typeCodingLib.FileName);
                        if (!SigmaRevitToolsApplication.Sigma.Subscribe(project, SigmaConnectorProjectType.SigmaConnectorProjectType_5dApplication,
                                OnProjectNotify, OnProjectNotifyItem)) {
                            continue;
                        }
                        modelessWindow.SigmaTypeCoding_InitializeTreeView(_guid, libraryKey, project, typeCodingLib);
                        _projects.TryAdd(libraryKey, project);
                        ExecuteEvent(SigmaTypeCodingAction.AddParameters, null, null, null, null);
                    }

                    global::Sigma.ISigmaItem item;
                    // A library without its own link field, or with an unnamed one, is searched by
                    // the handler's default field name. Custom fields are searched by their id and
                    // other fields by name.
                    if (typeCodingLib.LinkSigmaField == null || String.IsNullOrEmpty(typeCodingLib.LinkSigmaField.Name)) {
                        item = project.FindItemByValue(linkSigmaField.Name, typeCode);
                    }
                    else if (typeCodingLib.LinkSigmaField.IsCustomField) {
                        item = project.FindItemByCustomValue(typeCodingLib.LinkSigmaField.CustomFieldId, typeCode);
                    }
                    else {
                        item = project.FindItemByValue(typeCodingLib.LinkSigmaField.Name, typeCode);
                    }

                    if (item != null) {
                        modelessWindow.SigmaTypeCoding_SelectItemInTreeview(libraryKey, item);
                        return;
                    }
                }
            }
            modelessWindow.SigmaTypeCoding_SelectItemInTreeview(null, null);
        }

        /// <summary>
        /// Stores one request in the _event* fields and raises the event, and Execute reads
        /// whatever was stored last when Revit runs it. Nothing is queued while an exception report
        /// is pending or _event is null. _eventSigmaProjects is replaced only when a list is given,
        /// so calls passing null keep the earlier list.
        /// </summary>
        public void ExecuteEvent(SigmaTypeCodingAction action, IList<global::Sigma.ISigmaProject> projects, global::Sigma.ISigmaItem item, SigmaElement element, Exception ex) {
            if (!ProcessingException) {
                if (this._event != null) {
                    this._eventAction = action;
                    if (projects != null) {
                        _eventSigmaProjects.Clear();
                        if (projects != null) {
                            foreach (global::Sigma.ISigmaProject project in projects) {
                                _eventSigmaProjects.Add(project);
                            }
                        }
                    }
                    _eventSigmaItem = item;
                    _eventSigmaElement = element;
                    _eventException = ex;
                    _event.Raise();

                    // After raising, RevitUtilities.ToggleForegroundWindow is called with Revit's
                    // main application window.
                    RevitUtilities.ToggleForegroundWindow(Autodesk.Windows.ComponentManager.ApplicationWindow);
                }
            }
        }
        /// <summary>
        /// True from a HandleException request until Execute has reported it. Run's catch block
        /// waits on this, and ExecuteEvent drops requests while it is true.
        /// </summary>
        private bool ProcessingException {
            get {
                return _eventException != null;
            }
        }

        /// <summary>
        /// Called by Revit on its API thread, once for each raise, to act on the request stored by
        /// ExecuteEvent. Every case runs inside this try, so a failure in any action is reported
        /// through the window rather than propagating into Revit.
        /// </summary>
        public void Execute(UIApplication uiApp) {
            try {
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                switch (_eventAction) {

                    case SigmaTypeCodingAction.Initialize: {
                            // Skipped once the window is initialised. Each subscribed project's
                            // file is registered as a library, reusing its key when already
                            // stored, then shown in the tree and recorded in _projects. With more
                            // than one stored library, the library parameters are added so that
                            // coding can record its source library. SetSelected then reflects the
                            // current selection.
                            if (!modelessWindow.SigmaTypeCoding_Initialized) {
                                SigmaExtensibleStorage extensibleStorage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
                                foreach (global::Sigma.ISigmaProject project in _eventSigmaProjects) {
                                    string libraryKey = AddLibraryToExtensibleStorage(extensibleStorage.TypeCodingLibs, project.Filename);
                                    modelessWindow.SigmaTypeCoding_InitializeTreeView(_guid, libraryKey, project, extensibleStorage.TypeCodingLibs[libraryKey]);
                                    _projects.TryAdd(libraryKey, project);
                                }
                                if (extensibleStorage.TypeCodingLibs.Count > 1) {
                                    RevitUtilities.AddSigmaLibraryParameters(uiApp.Application, _config);
                                }
                                SetSelected();
                            }
                            break;
                        }
                    case SigmaTypeCodingAction.Subscribe: {
                            SigmaExtensibleStorage extensibleStorage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
                            global::Sigma.ISigmaProject project = SigmaRevitToolsApplication.Sigma.ActiveProject;
                            string libraryKey = extensibleStorage.TypeCodingLibs.GetKeyForValue(project.Filename);
                            // Acts only when the active project's file is not yet a tracked
                            // library. Subscribing first means a project that refuses the
                            // subscription is never added to storage or to the tree.
                            if (libraryKey == null || !_projects.ContainsKey(libraryKey)) {
                                if (SigmaRevitToolsApplication.Sigma.Subscribe(project, SigmaConnectorProjectType.SigmaConnectorProjectType_5dApplication,
                                        OnProjectNotify, OnProjectNotifyItem)) {
                                    libraryKey = AddLibraryToExtensibleStorage(extensibleStorage.TypeCodingLibs, project.Filename);
                                    modelessWindow.SigmaTypeCoding_InitializeTreeView(_guid, libraryKey, project, extensibleStorage.TypeCodingLibs[libraryKey]);
                                    _projects.TryAdd(libraryKey, project);
                                    SetSelected();
                                    RevitUtilities.AddSigmaLibraryParameters(uiApp.Application, _config);
                                }
                            }
                            break;
                        }
                    case SigmaTypeCodingAction.ApplyCoding:
                    case SigmaTypeCodingAction.RemoveCoding: {
                            if (selectedIds.Count > 0) {
                                // The window's scope decides whether codes are written to
                                // instances (Instance) or to types (any other scope).
                                ApplyTypeCoding(uiDoc, modelessWindow.SigmaTypeCoding_Scope == SigmaTypeCodingScope.Instance);
                            }
                            else {
                                modelessWindow.ShowMessage("Please select at least one element in the model.");
                            }
                            break;
                        }
                    case SigmaTypeCodingAction.SetSelected: {
                            modelessWindow.SigmaTypeCoding_SetSelected();
                            break;
                        }
                    case SigmaTypeCodingAction.SetVisibity: {
                            // Hiding and unhiding elements modifies the view, so ApplyVisibility
                            // needs this transaction. A failure rolls it back and rethrows to the
                            // outer catch.
                            Transaction transaction = new Transaction(uiDoc.Document, "Apply Visibility");
                            transaction.Start();
                            try {
                                ApplyVisibility(uiDoc, modelessWindow.SigmaTypeCoding_HideElements);
                                transaction.Commit();
                            }
                            catch (Exception) {
                                transaction.RollBack();
                                throw;
                            }
                            break;
                        }
                    case SigmaTypeCodingAction.SetTracking: {
                            if (modelessWindow.SigmaTypeCoding_ReflectInTreeview) {
                                ApplyTracking(uiDoc);
                            }
                            break;
                        }
                    case SigmaTypeCodingAction.AddParameters: {
                            RevitUtilities.AddSigmaLibraryParameters(uiApp.Application, _config);
                            break;
                        }
                    case SigmaTypeCodingAction.SetSigmaLinkField: {
                            SigmaExtensibleStorage extensibleStorage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
                            global::Sigma.ISigmaProject project = SigmaRevitToolsApplication.Sigma.ActiveProject;
                            string libraryKey = extensibleStorage.TypeCodingLibs.GetKeyForValue(project.Filename);
                            if (libraryKey != null && _projects.ContainsKey(libraryKey)) {
                                TypeCodingLib lib = extensibleStorage.TypeCodingLibs[libraryKey];
                                // TypeCodingLib is replaced with a new instance that keeps the
                                // file name and UpdateAfterExport. The tree is rebuilt because the
                                // field used to match codes has changed. Only the active project's
                                // library is affected, and only if it is already tracked.
                                extensibleStorage.TypeCodingLibs[libraryKey] = new TypeCodingLib(lib.FileName, modelessWindow.SigmaTypeCoding_LinkSigmaField,
                                        lib.UpdateAfterExport);
                                modelessWindow.SigmaTypeCoding_ReInitializeTreeView(libraryKey, project, extensibleStorage.TypeCodingLibs[libraryKey]);
                            }
                            break;
                        }
                    case SigmaTypeCodingAction.SetUpdateAfterExport: {
                            SigmaExtensibleStorage extensibleStorage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
                            global::Sigma.ISigmaProject project = SigmaRevitToolsApplication.Sigma.ActiveProject;
                            string libraryKey = extensibleStorage.TypeCodingLibs.GetKeyForValue(project.Filename);
                            if (libraryKey != null && _projects.ContainsKey(libraryKey)) {
                                TypeCodingLib lib = extensibleStorage.TypeCodingLibs[libraryKey];
                                // Same replacement as SetSigmaLinkField but for the
                                // UpdateAfterExport flag. The tree is not rebuilt, because item
                                // lookup does not depend on this flag.
                                extensibleStorage.TypeCodingLibs[libraryKey] = new TypeCodingLib(lib.FileName, lib.LinkSigmaField,
                                        modelessWindow.SigmaTypeCoding_UpdateAfterExport);
                            }
                            break;
                        }
                    case SigmaTypeCodingAction.Finalize: {
                            try {
                                // Settings are saved only while a document is still open, for
                                // example not after it has closed. The finally always nulls
                                // modelessWindow, which releases Run's final wait loop.
                                if (uiDoc != null && uiDoc.Document != null) {
                                    SigmaExtensibleStorage extensibleStorage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
                                    extensibleStorage.SaveConfig(_config);
                                    extensibleStorage.HideElements = modelessWindow.SigmaTypeCoding_HideElements;
                                    extensibleStorage.ReflectInTreeview = modelessWindow.SigmaTypeCoding_ReflectInTreeview;
                                }
                                if (modelessWindow != null) {
                                    modelessWindow.Close();
                                }
                            }
                            finally {
                                modelessWindow = null;
                            }
                            break;
                        }
                    case SigmaTypeCodingAction.HandleException: {
                            modelessWindow.ShowMessageAndSendBugReport(_eventException);
                            // Clearing the exception ends ProcessingException, which releases
                            // Run's wait and lets ExecuteEvent queue requests again.
                            _eventException = null;
                            break;
                        }
                }
            }
            catch (Exception ex) {
                modelessWindow.ShowMessageAndSendBugReport("External Event handler", ex);
            }
        }

        /// <summary>
        /// Falls back to a Revit TaskDialog when there is no window to show the message in.
        /// </summary>
        private void ShowMessage(string msg) {
            if (modelessWindow != null) {
                modelessWindow.ShowMessage(msg);
            }
            else {
                TaskDialog.Show("5D Type Coding", msg);
            }
        }

        /// <summary>
        /// Required by IExternalEventHandler, which uses this string to identify the handler.
        /// </summary>
        public string GetName() {
            return "SigmaTypeCoding external event handler";
        }
        /// <summary>
        /// Non-null from Start until Run's finally. It doubles as the "worker alive" flag for
        /// Start's guard and for IsActive.
        /// </summary>
        private ExternalEvent _event;
        /// <summary>
        /// Together with _eventSigmaProjects, _eventSigmaItem, _eventSigmaElement and
        /// _eventException, this forms the one-request mailbox that ExecuteEvent writes and Execute
        /// reads.
        /// </summary>
        private SigmaTypeCodingAction _eventAction;
        private Guid _guid = Guid.Empty;
        /// <summary>
        /// Null means no window exists. Execute's Finalize, the Idling handler and TogglePane's
        /// create branch are the places that change it.
        /// </summary>
        private SigmaTypeCodingPage modelessWindow = null;
        /// <summary>
        /// A snapshot of the Revit selection taken by SetSelected. Coding, selection summaries and
        /// tracking all read from it.
        /// </summary>
        private ICollection<ElementId> selectedIds = new List<ElementId>();
        /// <summary>
        /// Default lookup field for new libraries and for libraries without a named link field.
        /// </summary>
        private LinkSigmaField linkSigmaField = new LinkSigmaField("Number");
        private ExportConfiguration.ExportConfiguration _config = null;
        /// <summary>
        /// Polling period for Run's loops. Stop, project crashes and the end of a pending request
        /// therefore take effect within about one interval.
        /// </summary>
        private int _intervalMs = 200;
        private bool _running = false;
        private bool _checkPage = false;
        /// <summary>
        /// Maps library keys to subscribed projects. It is written from Execute and ApplyTracking
        /// and enumerated by the worker in IsRunning and Run's finally.
        /// </summary>
        private ConcurrentDictionary<string, global::Sigma.ISigmaProject> _projects = new ConcurrentDictionary<string, global::Sigma.ISigmaProject>();
        private IList<global::Sigma.ISigmaProject> _eventSigmaProjects = new List<global::Sigma.ISigmaProject>();
        private global::Sigma.ISigmaItem _eventSigmaItem = null;
        private SigmaElement _eventSigmaElement = null;
        private Exception _eventException = null;
    }
}
