using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using Ralvavan.Windows.Forms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding
{
	/// <summary>
	/// External event handler behind the modeless TypeCoding window.
	/// The window cannot change the model directly, so it raises an
	/// ExternalEvent and Revit calls Execute in API context to perform
	/// the requested action. A background thread keeps the Sigma project
	/// subscriptions alive while the window is open.
	/// </summary>
	internal class SigmaTypeCodingEventHandler : IExternalEventHandler
    {
		/// <summary>
		/// Window is shared with the background Run thread, which polls it for null to know the
		/// window has been closed.
		/// </summary>
		private SigmaTypeCodingPage modelessWindow;
		private ExportConfiguration.ExportConfiguration _config;
		/// <summary>
		/// Cleared by Stop from any thread; Run's loop checks it every _intervalMs, so shutdown can
		/// take up to one interval.
		/// </summary>
		private bool _running;
		/// <summary>
		/// Set by Run after an exception has been handled; Idling then closes the window on the
		/// Revit thread, since Run cannot touch the model or the window directly.
		/// </summary>
		private bool _checkPage;
		private ExternalEvent _event;
		/// <summary>
		/// Request slots read by Execute. ExecuteEvent overwrites them before each Raise, so if a
		/// second request arrives before Execute runs, only the last one is carried out.
		/// </summary>
		private SigmaTypeCodingAction _eventAction;
		private ISigmaItem _eventSigmaItem;
		private SigmaElement _eventSigmaElement;
		/// <summary>
		/// Non-null while an exception report is pending; ProcessingException reads it and
		/// ExecuteEvent drops all other requests until Execute clears it.
		/// </summary>
		private Exception _eventException;

		/// <summary>
		/// Application.Idling event - closes the page after the service stopped on an exception
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Application_Idling(object sender, IdlingEventArgs e)
		{
			if (_checkPage)
			{
				if (modelessWindow != null)
				{
					try
					{
						// The finally clears the reference even if Close throws, so Run's wait
						// loop for a null window still ends.
						modelessWindow.Close();
					}
					finally
					{
						modelessWindow = null;
					}
				}
				_checkPage = false;
			}
		}

		/// <summary>
		/// Handle the document closed event and stop the service
		/// when the document was closed successfully
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void Application_DocumentClosed(object sender,
			DocumentClosedEventArgs args)
		{
			// Stops only when the close succeeded; a cancelled or failed close leaves the service
			// running.
			if (args.Status == RevitAPIEventStatus.Succeeded)
			{
				Stop();
			}
		}

		/// <summary>
		/// Toggle TypeCoding panel visibility
		/// </summary>
		/// <param name="application">UIApplication</param>
		public void TogglePane(UIApplication application)
		{
			// First toggle creates and shows the window and starts the service; a hidden window is
			// shown again; a visible one makes the toggle stop the service, and Finalize then
			// closes the window.
			if (modelessWindow == null)
			{
				modelessWindow = new SigmaTypeCodingPage(application.ActiveUIDocument, linkSigmaField)
				{
					Topmost = true
				};
				modelessWindow.Show();
				Start(application);
			}
			else if (modelessWindow.Visibility == System.Windows.Visibility.Hidden)
			{
				modelessWindow.SigmaTypeCoding_UnhideWindow();
			}
			else
			{
				Stop();
			}
		}

		/// <summary>
		/// Add a SigmaTypeCodingLibrary node to TypeCodingLibs if it does not
		/// already exist
		/// </summary>
		/// <param name="_typeCodingLibs">typeCodingLibs</param>
		/// <param name="filename">library file name to look for</param>
		/// <returns>unique key for SigmaTypeCodingLibrary node</returns>
		private string AddLibraryToExtensibleStorage(TypeCodingLibCollection _typeCodingLibs, string filename)
		{
			// Reuses the key already stored for this file name, so the same library file is stored
			// only once.
			string uniqueKey = _typeCodingLibs.GetKeyForValue(filename);
			if (uniqueKey == null)
			{
				// A fresh key is taken only for a file name not yet stored; the new entry uses the
				// default "Number" link field and update-after-export turned on.
				uniqueKey = _typeCodingLibs.UniqueKey;
				_typeCodingLibs[uniqueKey] = new TypeCodingLib(filename, linkSigmaField, true);
			}
			return uniqueKey;
		}

		/// <summary>
		/// Start listening application events
		/// </summary>
		/// <param name="application"></param>
		private void Start(UIApplication application)
        {
			// A second Start while the event exists does nothing, so only one Run thread and one
			// Idling subscription exist at a time.
			if (_event == null)
            {
				// initialize extensible storage / configuration

				UIDocument uiDoc = application.ActiveUIDocument;
				if (uiDoc != null)
				{
					Document doc = uiDoc.Document;
					if (doc != null)
					{
						// Idling is subscribed here, and Application_Idling is the only place that
						// closes the window after an exception.
						application.Idling += Application_Idling;

						// intialize extensible storage
						_guid = Guid.Empty;
						// Passes _guid by reference; the returned guid is later handed to the
						// treeview and reused on every later storage lookup.
						SigmaExtensibleStorage _extensibleStorage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);

                        // export configuration
                        _config = new ExportConfiguration.ExportConfiguration();
						_extensibleStorage.LoadConfig(_config);
						ExportConfigurationData configurationData = new ExportConfigurationData(doc, _extensibleStorage);
						// An empty category list is filled from the model, so the treeview always
						// has categories to show.
						if (_config.Categories.Count == 0)
						{
							// we need export categories - this bootstraps a config file
							configurationData.PopulateCategoriesFromModel(_config, false);
						}

						// attach treeview to our configuration
						modelessWindow.EnableInstanceCoding(_config, configurationData);

						// initialize TypeCodingEvent
						modelessWindow.SigmaTypeCoding_HideElements = _extensibleStorage.HideElements;
						// Both options are loaded from the model before the event exists, so the
						// first Initialize already sees the saved values.
						modelessWindow.SigmaTypeCoding_ReflectInTreeview = _extensibleStorage.ReflectInTreeview;

						// create the event
						_event = ExternalEvent.Create(this);

						// create service object to be exectured
						var serviceTask = new Thread(Run);
						// Run is started last, because it raises _event and reads the window, and
						// both must already be set.
						serviceTask.Start();
					}
				}
			}
		}

        /// <summary>
        /// Background service: subscribes to the open Sigma projects and
        /// watches for active project changes until stopped.
        /// </summary>
        private void Run()
        {
			try
			{
				// start listenting to the projects we cound find
				_projects.Clear();
				// Must be true before the first IsRunning read in the loop below.
				_running = true;
				var projects = new List<ISigmaProject>();
				foreach (ISigmaProject project in SigmaRevitToolsApplication.Sigma.Projects)
				{
					// Only projects whose Subscribe returned true are passed to Initialize; the
					// others get no treeview node.
					if (SigmaRevitToolsApplication.Sigma.Subscribe(project,
						SigmaConnectorProjectType.mtLibrary,
						OnProjectNotify, OnProjectNotifyItem))
                    {
						projects.Add(project);
					}
				}
				// Initialize runs later on the Revit thread, and there it fills _projects; until
				// then IsRunning has no projects to check.
				ExecuteEvent(SigmaTypeCodingAction.Initialize, projects, null, null, null);

				SigmaRevitToolsApplication.SelectionChanged.SelectionChanged += OnSelectionChanged;
				// Baseline for the active project: the loop raises Subscribe only when
				// ActiveProject differs from it.
				var project0 = SigmaRevitToolsApplication.Sigma.ActiveProject;
				try
				{
					while (IsRunning)
					{
						// look for ActiveProject changes
						if (!modelessWindow.SigmaTypeCoding_Initialized
							&& SigmaRevitToolsApplication.Sigma.ActiveProject != project0)
                        {
							project0 = SigmaRevitToolsApplication.Sigma.ActiveProject;
							ExecuteEvent(SigmaTypeCodingAction.Subscribe, null, null, null, null);
                        }
						Thread.Sleep(_intervalMs);
					}
				}
				finally
				{
					// Unsubscribing in finally releases the selection and project callbacks even
					// if the loop throws.
					SigmaRevitToolsApplication.SelectionChanged.SelectionChanged -= OnSelectionChanged;
					foreach (var item in _projects)
					{
						SigmaRevitToolsApplication.Sigma.Unsubscribe(item.Value, OnProjectNotify, OnProjectNotifyItem);
					}
				}
				// Finalize saves settings and closes the window on the Revit thread; Run then
				// waits until modelessWindow is null.
				ExecuteEvent(SigmaTypeCodingAction.Finalize, null, null, null, null);

				// wait for the modeless window to close
				while (modelessWindow != null)
				{
					Thread.Sleep(_intervalMs);
				}
			}
			catch (Exception ex)
			{
				// handle exceptions
				ExecuteEvent(SigmaTypeCodingAction.HandleException, null, null, null, ex);

				// wait for the exception to be handled
				while (ProcessingException)
				{
					Thread.Sleep(_intervalMs);
				}
                // The window is closed on the next Idling, not here, because it belongs to the
                // Revit thread.
                _checkPage = true;
			}
            finally
            {
				_projects.Clear();
				// Run owns the event and is the only place that disposes it; IsActive turns false
				// and a later TogglePane can Start again.
				_event.Dispose();
				_event = null;
			}
		}

		bool IsRunning
        {
			get
			{
				// If any subscribed project no longer runs, the whole service stops, not just that
				// library.
				if (_running)
				{
					// look for project changes
					foreach (var item in _projects)
					{
						if (!SigmaRevitToolsApplication.Sigma.IsRunning(item.Value))
						{
							Stop();
							return false;
						}
					}
				}
				return _running;
			}
		}

		/// <summary>
		/// true while the external event exists
		/// </summary>
		public bool IsActive
		{
			get { return _event != null; }
		}

        public void Stop()
        {
			// shuts down the service object Run
            _running = false;
        }

		/// <summary>
		/// hide the modeless window
		/// </summary>
		/// <param name="uiDoc"></param>
		public void Hide(UIDocument uiDoc)
        {
			SigmaRevitToolsApplication
					.ExtensibleStorage(ref _guid, uiDoc.Document)
					.SaveConfig(_config);
			modelessWindow.Visibility = System.Windows.Visibility.Hidden;
		}

		/// <summary>
		/// unhide the modeless window
		/// </summary>
		public void Unhide()
        {
			modelessWindow.SigmaTypeCoding_UnhideWindow();
		}


		/// <summary>
		/// handle SigmaProject notifications
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnProjectNotify(object sender, ProjectNotifyEventArgs e)
        {
            switch (e.Notification)
            {
                // A project shutting down stops the whole service.
                case SigmaProjectNotification.spnShutdown:
					Stop();
					break;

				// Deactivation may mean another project became active, so it is subscribed through
				// the event on the Revit thread.
				case SigmaProjectNotification.spnDeactivate:
					// activeproject may have changed - trackActive
					ExecuteEvent(SigmaTypeCodingAction.Subscribe, null, null, null, null);
					break;
            }
        }

        /// <summary>
        /// handle SigmaProject item notifications
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProjectNotifyItem(object sender, ProjectNotifyItemEventArgs e)
        {
            switch (e.Notification)
            {
                default:
					break;
            }
        }

		/// <summary>
		/// selection changed event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			SetSelected();
		}

		/// <summary>
		/// set selected element ids into page and update typecoding
		/// </summary>
		private void SetSelected()
        {
			// The list is rebuilt from the current selection, and Apply, Remove and tracking all
			// work on this copy.
			selectedIds.Clear();
			foreach (ElementId elementId in SigmaRevitToolsApplication.SelectionChanged.SelectedIds)
            {
				selectedIds.Add(elementId);
			}
			modelessWindow.SigmaTypeCoding_SetSelected();
			if (modelessWindow.SigmaTypeCoding_ReflectInTreeview)
			{
				ApplyTracking(SigmaRevitToolsApplication.SelectionChanged.ActiveUIDocument);
			}
		}

		/// <summary>
		/// tests if the current selectedIds are typed coded
		/// </summary>
		/// <param name="uiDoc"></param>
		/// <param name="uniqueLibraryKey">LibraryKey if Unique selection is typed coded</param>
		/// <param name="uniqueTypeCode">TypeCode if Unique selection is typed coded</param>
		/// <returns>type coding state of the selection</returns>
		public SigmaTypeCodingSelected IsSelectedTypeCoded(UIDocument uiDoc, 
			out string uniqueLibraryKey, out string uniqueTypeCode)
        {
			uniqueLibraryKey = null;
			uniqueTypeCode = null;
			// Empty means nothing is selected; None means elements are selected but no code was
			// found.
			if ((selectedIds == null) || (selectedIds.Count == 0))
			{
				return SigmaTypeCodingSelected.Empty;
			}
			// Walk example: codes A, A give Unique; A, B give All; "", A or A, "" give Some; all
			// empty stays None. Unique keeps only the first element's library key.
			SigmaTypeCodingSelected retval = SigmaTypeCodingSelected.None;
			foreach (ElementId elementId in selectedIds)
			{
				Element element = uiDoc.Document.GetElement(elementId);
				string libraryKey = RevitUtilities.LibraryKey(element, _config.ElementCostReferenceParameter != null && !string.IsNullOrEmpty(_config.ElementCostReferenceParameter.Value));
				string typeCode = RevitUtilities.TypeCode(
					element,
					_config.ObjectTypeCostReferenceParameter,
					_config.ElementCostReferenceParameter);
				if (string.IsNullOrEmpty(typeCode))
				{
					if (!string.IsNullOrEmpty(uniqueTypeCode))
					{
						retval = SigmaTypeCodingSelected.Some;
						break;
					}
					// Empty string marks that an uncoded element was seen, unlike null, which
					// means no element was seen yet.
					uniqueTypeCode = string.Empty;
				}
				else
				{
					if (uniqueTypeCode == null)
					{
						uniqueLibraryKey = libraryKey;
						uniqueTypeCode = typeCode;
						retval = SigmaTypeCodingSelected.Unique;
					}
					else if (typeCode != uniqueTypeCode)
					{
						// Once a coded and an uncoded element are both seen, the result is Some
						// and the loop ends.
						if (uniqueTypeCode == string.Empty)
						{
							retval = SigmaTypeCodingSelected.Some;
							break;
						}
						retval = SigmaTypeCodingSelected.All;
					}
				}
			}
			return retval;
		}

		    /// <summary>
		    /// Get family, type and element names of the current selection
		    /// </summary>
		    /// <returns>object type id shared by the selection, InvalidElementId if several types are selected</returns>
		public ElementId SelectedElementInfo(UIDocument uiDoc, 
			out string familyName, out string objectTypeName, 
			out string elementName, out Element firstElement)
        {
			// Null when nothing is selected or no type is found, InvalidElementId when the
			// selection spans several types, otherwise the one shared type id.
			ElementId retval = null;
			firstElement = null;
			if ((selectedIds == null) || (selectedIds.Count == 0))
			{
				familyName = "-";
				objectTypeName = "-";
				elementName = "<no elements selected>";
				return retval;
			}
			List<string> families = new List<string>();
			List<ElementType> objectTypes = new List<ElementType>();
			familyName = string.Empty;
			objectTypeName = string.Empty;
			elementName = string.Empty;
			foreach (ElementId elementId in selectedIds)
			{
				Element element = uiDoc.Document.GetElement(elementId);
				// The first element with a non-empty name sets elementName and firstElement, so
				// firstElement can be a later element than the first id.
				if (string.IsNullOrEmpty(elementName))
                {
					elementName = RevitUtilities.GetElementName(element, _config.TextFieldParameter);
                    firstElement = element;
                }
				ElementId objectTypeId = element.GetTypeId();
				if (element.Document.GetElement(objectTypeId) is ElementType objectType)
                {
					if (!string.IsNullOrEmpty(objectType.FamilyName))
					{
						if (string.IsNullOrEmpty(familyName))
						{
							// this is the family that appears in editbox
							familyName = objectType.FamilyName;
						}
						if (!families.Contains(objectType.FamilyName))
						{
							// keep track for number of family names beyond first
							families.Add(objectType.FamilyName);
						}
					}
					if (string.IsNullOrEmpty(objectTypeName))
					{
						// this is the typename that appears in editbox
						objectTypeName = objectType.Name;
					}
					if (!objectTypes.Contains(objectType))
					{
						// keep track for number of typenames beyond first
						objectTypes.Add(objectType);
					}
					if (retval == null)
					{
						// this is the index of the objecttype that
						// appears in listbox, and is highlighted in the
						// recommended values as one that is typecoded
						retval = objectTypeId;
					}
					else if (retval != objectTypeId)
					{
						// don't highlight it later because multiple
						// types were selected
						retval = ElementId.InvalidElementId;
					}
				}
			}
			// Example: 4 distinct families show "Name (and 3 more families)"; the first name
			// counts as one of them.
			if (families.Count == 2)
            {
				familyName += " (and one more family)";
			}
			else if (families.Count > 2)
			{
				int others = families.Count - 1;
				familyName += string.Format(" (and {0} more families)", others.ToString());
			}
			if (objectTypes.Count == 2)
			{
				objectTypeName += " (and one more type)";
			}
			else if (objectTypes.Count > 2)
			{
				int others = objectTypes.Count - 1;
				objectTypeName += string.Format(" (and {0} more types)", others.ToString());
			}
			// Counts selected ids, not distinct elements: three ids show "(and 2 more elements)".
			if (selectedIds.Count == 2)
			{
				elementName += " (and one more element)";
			}
			else if (selectedIds.Count > 2)
			{
				int others = selectedIds.Count - 1;
				elementName += string.Format(" (and {0} more elements)", others.ToString());
			}
			return retval;
        }

		/// <summary>
		/// apply type coding to an element or object type
		/// </summary>
		/// <param name="element">element to apply type coding to</param>
		/// <param name="sigmaElement">type coding information</param>
		/// <param name="inst">instance or type coding?</param>
		private bool ApplyTypeCodingToElement(Element element, SigmaElement sigmaElement, bool inst)
		{
            // Returns false when the link is empty or the target parameter is missing, and
            // ApplyTypeCoding then rolls back the whole batch.
            bool retval = false;
            string link = sigmaElement.Link;
			if (!string.IsNullOrEmpty(link))
            {
				// Both element and type parameters are read even for instance coding, because type
				// coding also clears the instance value.
				PropertyTable pt0 = new PropertyTable("Element");
				RevitUtilities.CollectParameters(element.Parameters, pt0);
				ElementType inst1 = element.Document.GetElement(element.GetTypeId()) as ElementType;
				PropertyTable pt1 = new PropertyTable("ObjectType");
				if (inst1 != null)
				{
					RevitUtilities.CollectParameters(inst1.Parameters, pt1);
				}
				bool dirty0 = false;
				bool dirty1 = false;
				if (inst)
				{
					// only copy type coding to selected element
					if (pt0.Properties.Contains(_config.ElementCostReferenceParameter.Value))
					{
						pt0[_config.ElementCostReferenceParameter.Value] = link;
						if (pt0.Properties.Contains(RevitUtilities.ElementSigmaLibraryParameterName)
							&& !string.IsNullOrEmpty(sigmaElement.LibraryKey))
						{
							pt0[RevitUtilities.ElementSigmaLibraryParameterName] = sigmaElement.LibraryKey;
						}
						dirty0 = true;
					}
				}
				else
				{
					// set object type information
					if (pt1.Properties.Contains(_config.ObjectTypeCostReferenceParameter.Value))
					{
						pt1[_config.ObjectTypeCostReferenceParameter.Value] = link;
						if (pt1.Properties.Contains(RevitUtilities.ObjectTypeSigmaLibraryParameterName)
							&& !string.IsNullOrEmpty(sigmaElement.LibraryKey))
						{
							pt1[RevitUtilities.ObjectTypeSigmaLibraryParameterName] = sigmaElement.LibraryKey;
						}
						dirty1 = true;
						// Clearing the instance value lets the type value take effect for this
						// element.
						if (_config.ElementCostReferenceParameter != null 
							&& !string.IsNullOrEmpty(_config.ElementCostReferenceParameter.Value)
							&& pt0.Properties.Contains(_config.ElementCostReferenceParameter.Value))
                        {
							// object type assignment clears any instance assignments
							pt0[_config.ElementCostReferenceParameter.Value] = "";
							dirty0 = true;
						}
					}

				}
				if (dirty0)
				{
					SetParameterValuesFromProperties(element.Parameters, pt0);
					retval = true;
				}
				if (dirty1)
				{
					// inst1 is non-null here, because dirty1 is set only after pt1 held a
					// parameter that came from inst1.
					SetParameterValuesFromProperties(inst1.Parameters, pt1);
					retval = true;
				}
			}
            return retval;
        }

		/// <summary>
		/// Remove TypeCoding from an element and it's object type
		/// by setting the parameter contents to empty strings
		/// </summary>
		/// <param name="element"></param>
		private void RemoveTypeCodingFromElement(Element element)
		{
			// Instance values are cleared only when an instance parameter is set up; the type is
			// always cleared when there is one.
			if (_config.ElementCostReferenceParameter != null 
				&& !string.IsNullOrEmpty(_config.ElementCostReferenceParameter.Value))
			{
				PropertyTable pt0 = new PropertyTable("Element");
				RevitUtilities.CollectParameters(element.Parameters, pt0);
				if (pt0.Properties.Contains(_config.ElementCostReferenceParameter.Value))
				{
					pt0[_config.ElementCostReferenceParameter.Value] = "";
					if (pt0.Properties.Contains(RevitUtilities.ElementSigmaLibraryParameterName))
					{
						pt0[RevitUtilities.ElementSigmaLibraryParameterName] = "";
					}
					SetParameterValuesFromProperties(element.Parameters, pt0);
				}
			}
			if (element.Document.GetElement(element.GetTypeId()) is ElementType inst1)
			{
				PropertyTable pt1 = new PropertyTable("ObjectType");
				RevitUtilities.CollectParameters(inst1.Parameters, pt1);
				if (pt1.Properties.Contains(_config.ObjectTypeCostReferenceParameter.Value))
				{
					pt1[_config.ObjectTypeCostReferenceParameter.Value] = "";
				}
				if (pt1.Properties.Contains(RevitUtilities.ObjectTypeSigmaLibraryParameterName))
				{
					pt1[RevitUtilities.ObjectTypeSigmaLibraryParameterName] = "";
				}
				// The type is written back even when neither value changed; unchanged values are
				// skipped in SetParameterValuesFromProperties.
				SetParameterValuesFromProperties(inst1.Parameters, pt1);
			}
		}

		/// <summary>
		/// translate PropertyTable values into parameter values
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="propertyTable"></param>
		private void SetParameterValuesFromProperties(
			ParameterSet parameters,
			PropertyTable propertyTable)
        {
			// Parameters with no matching property, or with a null value, are left as they are;
			// read-only parameters are always skipped.
			foreach (Parameter parameter in parameters)
			{
				if (!parameter.IsReadOnly)
				{
					object propertyValue = propertyTable[parameter.Definition.Name];
                    if (propertyValue != null)
                    {
						// Booleans are stored as 1 or 0.
						if (propertyValue is Boolean)
                        {
							bool newval = (bool)propertyValue;
							int intval2 = newval ? 1 : 0;
							if (intval2 != parameter.AsInteger())
							{
								parameter.Set(intval2);
							}
						}
						else
                        {
							string strval = (string)propertyValue;
							// Non-string parameters are compared and set through the displayed
							// value string, so units follow the value-string formatting.
							if (parameter.StorageType == StorageType.String)
							{
								// Values are compared first so unchanged parameters are not
								// written.
								if (parameter.AsString() != strval)
								{
									parameter.Set(strval);
								}
							}
							else if (parameter.AsValueString() != strval)
							{
								// only set the value string when it differs
								parameter.SetValueString(strval);
							}
						}
                    }
                }
			}
        }

		/// <summary>
		/// apply TypeCoding form SigmaTypeCodingEventHandler._eventAction and
		/// _eventSigmaElement
		/// </summary>
		/// <param name="uiDoc"></param>
		private void ApplyTypeCoding(UIDocument uiDoc, bool inst)
        {
            Transaction tr = new Transaction(uiDoc.Document, "Apply Type Coding");
            tr.Start();
			try
			{
				// One failed element rolls back the whole batch, so coding is never applied to
				// only part of the selection. Removal never fails this way.
				bool dirty = true;
				foreach (ElementId elementId in selectedIds)
				{
					Element element = uiDoc.Document.GetElement(elementId);
					if (_eventAction == SigmaTypeCodingAction.RemoveCoding)
					{
						RemoveTypeCodingFromElement(element);
					}
					else
					{
						if (!ApplyTypeCodingToElement(element, _eventSigmaElement, inst))
						{
							dirty = false;
							break;
						}
					}
				}
				if (dirty)
				{
					// Hiding runs inside the same transaction, so a rollback undoes it together
					// with the parameter changes.
					if (modelessWindow.SigmaTypeCoding_HideElements)
					{
						View view = uiDoc.Document.ActiveView;
						if (_eventAction == SigmaTypeCodingAction.RemoveCoding)
						{
							view.UnhideElements(selectedIds);
						}
						else
						{
							view.HideElements(selectedIds);
						}
						uiDoc.RefreshActiveView();
					}
					tr.Commit();
					string message;
					if (_eventAction == SigmaTypeCodingAction.RemoveCoding)
					{
						message = "Removed Type Coding from {0} element(s).";
					}
					else
					{
						message = "Applied Type Coding to {0} element(s).";
					}
					modelessWindow.ShowMessage(string.Format(message, selectedIds.Count.ToString()));
				}
				else
				{
					tr.RollBack();
					modelessWindow.ShowMessage("No Type Coding information is present in the selected library node.");
				}
			}
            catch (Exception)
            {
                tr.RollBack();
                throw;
            }
        }

		public void ApplyVisibility(UIDocument uiDoc, bool hide)
		{
			Document doc = uiDoc.Document;
			View view = doc.ActiveView;
			FilteredElementCollector elementCollector = new FilteredElementCollector(doc);
			// This OR filter takes both elements and element types, so the collector runs over the
			// whole document.
			elementCollector.WherePasses(
				new LogicalOrFilter(
					new ElementIsElementTypeFilter(false),
					new ElementIsElementTypeFilter(true)));
			ICollection<ElementId> idsToChange = new List<ElementId>();
			foreach (Element element in elementCollector)
			{
				// Only elements whose hidden state differs from the target are collected, so Hide
				// and Unhide skip elements already in that state.
				if (element.IsHidden(view) != hide
					&& RevitUtilities.IsTypeCoded(
						element, 
						_config.ObjectTypeCostReferenceParameter,
						_config.ElementCostReferenceParameter)
					&& element.CanBeHidden(view))
				{
					idsToChange.Add(element.Id);
				}
			}
			// Nothing is hidden or refreshed when no element needs to change.
			if (idsToChange.Count > 0)
			{
				if (hide)
				{
					view.HideElements(idsToChange);
				}
				else
                {
					view.UnhideElements(idsToChange);
				}
				uiDoc.RefreshActiveView();
			}
		}

		private void ApplyTracking(UIDocument uiDoc)
        {
			// for each selected element, get the guid for the SigmaProject
			foreach (ElementId elementId in selectedIds)
			{
				Element element = uiDoc.Document.GetElement(elementId);
				string libraryKey = RevitUtilities.LibraryKey(element, _config.ElementCostReferenceParameter != null && !string.IsNullOrEmpty(_config.ElementCostReferenceParameter.Value));
				string typeCode = RevitUtilities.TypeCode(
					element,
					_config.ObjectTypeCostReferenceParameter,
					_config.ElementCostReferenceParameter);
				// The first selected element whose code resolves to an item is selected in the
				// tree; if none does, the tree selection is cleared.
				if (typeCode != "")
				{
					var libItem = 
						SigmaRevitToolsApplication
							.ExtensibleStorage(ref _guid,
											   uiDoc.Document)
							.TypeCodingLibs[libraryKey];

					ISigmaProject project;
					if (_projects.ContainsKey(libraryKey))
					{
						project = _projects[libraryKey];
					}
					else
					{
						// A library stored in the model but not open yet is opened and subscribed
						// here; if Subscribe fails the element is skipped.
						project = SigmaRevitToolsApplication.Sigma.OpenProject(libItem.FileName);
						if (!SigmaRevitToolsApplication.Sigma.Subscribe(project,
							SigmaConnectorProjectType.mtLibrary,
							 OnProjectNotify, OnProjectNotifyItem))
                        {
							continue;
                        }
						// need it in the treeview for selection and validation
						modelessWindow.SigmaTypeCoding_InitializeTreeView(_guid, libraryKey, project, libItem);
						_projects.TryAdd(libraryKey, project);
						// need it in the object type for later sessions
						ExecuteEvent(SigmaTypeCodingAction.AddParameters, null, null, null, null);
					}

					ISigmaItem item;
					// A library without its own link field matches the code against the default
					// "Number" field.
					if (libItem.LinkSigmaField == null || string.IsNullOrEmpty(libItem.LinkSigmaField.Name))
					{
						item = project.FindItemByValue(linkSigmaField.Name, typeCode);
					}
					else
					{
						if (libItem.LinkSigmaField.IsCustomField)
						{
							item = project.FindItemByCustomValue(libItem.LinkSigmaField.CustomFieldId, typeCode);
						}
						else
						{
							item = project.FindItemByValue(libItem.LinkSigmaField.Name, typeCode);
						}
					}

					if (item != null)
					{
						modelessWindow.SigmaTypeCoding_SelectItemInTreeview(libraryKey, item);
						return;
					}
				}
			}
			modelessWindow.SigmaTypeCoding_SelectItemInTreeview(null, null);
		}

        #region IExternalEventHandler Members
		private Guid _guid = Guid.Empty;

        private readonly ICollection<ElementId> selectedIds = new List<ElementId>();
		private readonly LinkSigmaField linkSigmaField = new LinkSigmaField("Number");
		
		public void ExecuteEvent(SigmaTypeCodingAction action, 
			IList<ISigmaProject> projects, ISigmaItem item, SigmaElement element,
			Exception ex)
        {
			// While an exception is pending, every other request is dropped, so HandleException
			// cannot be overwritten before it runs.
			if (!ProcessingException)
			{
				// Requests made after Run has disposed the event are dropped.
				if (_event != null)
				{
					_eventAction = action;
					// The project list is replaced only when one is given, so other actions keep
					// the list from Initialize.
					if (projects != null)
					{
						_eventSigmaProjects.Clear();
						if (projects != null)
						{
							foreach (ISigmaProject project in projects)
							{
								_eventSigmaProjects.Add(project);
							}
						}
					}
					_eventSigmaItem = item;
					_eventSigmaElement = element;
					_eventException = ex;
					// asynch raise the event
					_event.Raise();
					// unstick the ApplicationWindow focus - a Revit bug maybe?
					// that causes the modeless window to ignore attempts to set focus
					RevitUtilities.ToggleForegroundWindow(Autodesk.Windows.ComponentManager.ApplicationWindow);
				}
			}
        }

		/// <summary>
		/// true while an exception is waiting to be handled
		/// </summary>
		private bool ProcessingException
		{
			get { return _eventException != null; }
		}

		/// <summary>
		/// Performs the action requested by the modeless window
		/// </summary>
		/// <param name="uiApp"></param>
		/// <remarks>This routine is called when the modeless window raises the event</remarks>
		public void Execute(UIApplication uiApp)
        {
            try
            {
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                switch (_eventAction)
                {
                    case SigmaTypeCodingAction.Initialize:
						// thsi happens before the first project is subscribed to, so no taskpanes will exist
						if (!modelessWindow.SigmaTypeCoding_Initialized)
						{
							SigmaExtensibleStorage _extensibleStorage = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
							foreach (ISigmaProject project in _eventSigmaProjects)
							{
								string uniqueKey = AddLibraryToExtensibleStorage(_extensibleStorage.TypeCodingLibs, project.Filename);
								modelessWindow.SigmaTypeCoding_InitializeTreeView(_guid, uniqueKey, project, _extensibleStorage.TypeCodingLibs[uniqueKey]);
								_projects.TryAdd(uniqueKey, project);
							}
                            // Library parameters are added only with more than one library, so a
                            // single-library model keeps only the cost code parameter.
                            if (_extensibleStorage.TypeCodingLibs.Count > 1)
                            {
								// add new library parameters if this is not a one library use
								RevitUtilities.AddSigmaLibraryParameters(uiApp.Application, _config);
							}
							SetSelected();
						}
						break;

					// Subscribe when a Sigma project is opened or activated (while a window is still open)
					// this happens out of Run
                    case SigmaTypeCodingAction.Subscribe:
						SigmaExtensibleStorage ex = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
						ISigmaProject project0 = SigmaRevitToolsApplication.Sigma.ActiveProject;
						string uniqueKey0 = ex.TypeCodingLibs.GetKeyForValue(project0.Filename);
						// Only projects not yet tracked are subscribed; a failed Subscribe changes
						// nothing.
						if (uniqueKey0 == null || !_projects.ContainsKey(uniqueKey0))
                        {
							if (SigmaRevitToolsApplication.Sigma.Subscribe(project0,
								SigmaConnectorProjectType.mtLibrary,
								OnProjectNotify, OnProjectNotifyItem)) {

								uniqueKey0 = AddLibraryToExtensibleStorage(ex.TypeCodingLibs, project0.Filename);
								modelessWindow.SigmaTypeCoding_InitializeTreeView(_guid, uniqueKey0, project0, ex.TypeCodingLibs[uniqueKey0]);
								_projects.TryAdd(uniqueKey0, project0);
								SetSelected();
								// add new library parameters if a project is added to the list
								RevitUtilities.AddSigmaLibraryParameters(uiApp.Application, _config);
							}
						}
						break;

                    case SigmaTypeCodingAction.ApplyCoding:
					case SigmaTypeCodingAction.RemoveCoding:
                        if (selectedIds.Count > 0)
                        {
							ApplyTypeCoding(uiDoc, modelessWindow.SigmaTypeCoding_Scope == SigmaTypeCodingScope.Instance);
                        }
                        else
                        {
							modelessWindow.ShowMessage("Please select at least one element in the model.");
                        }
                        break;

                    case SigmaTypeCodingAction.SetSelected:
						modelessWindow.SigmaTypeCoding_SetSelected();
						break;

					case SigmaTypeCodingAction.SetVisibity:
						Transaction tr0 = new Transaction(uiDoc.Document, "Apply Visibility");
						tr0.Start();
						try
						{
							ApplyVisibility(uiDoc, modelessWindow.SigmaTypeCoding_HideElements);
							tr0.Commit();
						}
						catch (Exception)
						{
							tr0.RollBack();
							throw;
						}
						break;

					case SigmaTypeCodingAction.SetTracking:
						if (modelessWindow.SigmaTypeCoding_ReflectInTreeview)
						{
							ApplyTracking(uiDoc);
						}
						break;

					case SigmaTypeCodingAction.AddParameters:
						RevitUtilities.AddSigmaLibraryParameters(uiApp.Application, _config);
						break;

					case SigmaTypeCodingAction.SetSigmaLinkField:
						SigmaExtensibleStorage ex2 = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
						ISigmaProject project2 = SigmaRevitToolsApplication.Sigma.ActiveProject;
						string uniqueKey2 = ex2.TypeCodingLibs.GetKeyForValue(project2.Filename);
						// Libraries are replaced, not edited, so the changed link field is stored
						// as a new TypeCodingLib.
						if (uniqueKey2 != null && _projects.ContainsKey(uniqueKey2))
						{
							TypeCodingLib lib2 = ex2.TypeCodingLibs[uniqueKey2];
							ex2.TypeCodingLibs[uniqueKey2] = new TypeCodingLib(
								lib2.FileName,
								modelessWindow.SigmaTypeCoding_LinkSigmaField,
								lib2.UpdateAfterExport);
							modelessWindow.SigmaTypeCoding_ReInitializeTreeView(uniqueKey2, project2, ex2.TypeCodingLibs[uniqueKey2]);
						}
						break;

					case SigmaTypeCodingAction.SetUpdateAfterExport:
						SigmaExtensibleStorage ex3 = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
						ISigmaProject project3 = SigmaRevitToolsApplication.Sigma.ActiveProject;
						string uniqueKey3 = ex3.TypeCodingLibs.GetKeyForValue(project3.Filename);
						if (uniqueKey3 != null && _projects.ContainsKey(uniqueKey3))
						{
							TypeCodingLib lib2 = ex3.TypeCodingLibs[uniqueKey3];
							ex3.TypeCodingLibs[uniqueKey3] = new TypeCodingLib(
								lib2.FileName,
								lib2.LinkSigmaField,
								modelessWindow.SigmaTypeCoding_UpdateAfterExport);
						}
						break;

					case SigmaTypeCodingAction.Finalize:
						try
						{
							// The document can already be closed when Finalize runs; settings are
							// saved only while it is open.
							if (uiDoc != null && uiDoc.Document != null)
							{
								SigmaExtensibleStorage ex4 = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, uiDoc.Document);
								ex4.SaveConfig(_config);
								ex4.HideElements = modelessWindow.SigmaTypeCoding_HideElements;
								ex4.ReflectInTreeview = modelessWindow.SigmaTypeCoding_ReflectInTreeview;
							}
							if (modelessWindow != null)
							{
								modelessWindow.Close();
							}
						}
                        finally
                        {
							// Run waits for this to become null before it disposes the event.
							modelessWindow = null;
						}
						break;

                    case SigmaTypeCodingAction.HandleException:
						modelessWindow.ShowMessageAndSendBugReport(_eventException);
						// Clearing the pending exception lets Run go on and unblocks ExecuteEvent.
						_eventException = null;
						break;
                }
            }
            catch (Exception ex)
            {
				// Errors are reported, not rethrown, so an exception never escapes Execute back
				// into Revit.
				modelessWindow.ShowMessageAndSendBugReport("External Event handler", ex);
            }
        }

        /// <summary>
        /// Name of the external event handler
        /// </summary>
        /// <remarks>This is a must implementation for IExternalEventHandler</remarks>
        public string GetName()
        {
            return "SigmaTypeCoding external event handler";
        }
		#endregion

		#region private data and types
		/// <summary>
		/// Poll interval for Run's loops, and the longest delay before a Stop takes effect.
		/// </summary>
		private readonly int _intervalMs = 200;
		/// <summary>
		/// Concurrent because Run reads and clears it while Execute adds to it on the Revit thread.
		/// </summary>
		private readonly ConcurrentDictionary<string, ISigmaProject> _projects =
			new ConcurrentDictionary<string, ISigmaProject>();
		private readonly IList<ISigmaProject> _eventSigmaProjects =
			new List<ISigmaProject>();
		#endregion
	}
}
