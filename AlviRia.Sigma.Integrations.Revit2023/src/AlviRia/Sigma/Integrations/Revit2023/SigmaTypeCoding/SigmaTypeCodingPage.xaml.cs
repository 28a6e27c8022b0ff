/*
 * Lets the user assign codes from one or more library project trees to the element selected in
 * Revit, and edit that element type's export settings. Each InitializeTreeView call registers a
 * library: the first reuses tv, and later calls build a new tab with a copied options expander and
 * tree, with _tabIndex mapping each library key to its tab. Tree nodes load their children lazily
 * on first expansion. When the Revit selection changes, SigmaTypeCoding_SetSelected pulls the
 * coding flags and element info from SigmaTypeCodingCommand.EventHandler and fills the export
 * panel. Apply, remove, visibility, tracking, link-field and update-after-export actions are all
 * posted back through EventHandler.ExecuteEvent. The shared fields _tv, _selectedIsTypeCoded and
 * _selectedElementLibraryKey/_selectedElementTypeCode decide which context menu and buttons are
 * enabled.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2023.SigmaProject;

using Sigma;

using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

using AlviRia.Sigma.Connector;

using Grid = System.Windows.Controls.Grid;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaTypeCoding
{
	/// <summary>
	/// Interaction logic for SigmaTypeCodingPage.xaml
	/// </summary>
	public partial class SigmaTypeCodingPage : System.Windows.Window
	{

		#region Inter-Command-Communication 
		
		/// <summary>
		/// Null until EnableInstanceCoding is called, and SetSelected hides every export panel
		/// while it is null.
		/// </summary>
		private ExportConfiguration.ExportConfiguration _config;
		private ExportConfigurationData _exportConfigurationData;

		/// <summary>
		/// Maps each library key to its tab position: the first key gets 0 and each later key gets
		/// tc.Items.Count at the moment it is added. A non-empty map also counts as "initialized".
		/// </summary>
		private Dictionary<string, int> _tabIndex = new Dictionary<string, int>();

		/// <summary>
		/// Tree of the active tab. It is switched by tab changes and by tree selection events, and
		/// all context-menu and selection logic works on it.
		/// </summary>
		private TreeView _tv;

		Guid _guid;

		/// <summary>
		/// The constructor sets this to Empty, SetSelected refreshes it from the event handler,
		/// ApplyCoding sets Unique and RemoveCoding sets None. Both Empty and None disable update
		/// and remove.
		/// </summary>
		private SigmaTypeCodingSelected _selectedIsTypeCoded = SigmaTypeCodingSelected.None;
		private string _selectedElementLibraryKey;
		private string _selectedElementTypeCode;

		/// <summary>
		/// Export object type whose Id matches the selected element's id. It stays null in instance
		/// scope or when nothing matches, so every export handler checks it first.
		/// </summary>
		private ExportObjectType _selectedObjectType;
		private Element _selectedElement;

		/// <summary>
		/// Cleared while SelectItemInTreeview moves the selection in code, so SelectedItemChanged
		/// does not apply coding to the nodes it passes.
		/// </summary>
		bool _enabled = true;
		/// <summary>
		/// Cleared while SetSelected fills the export controls, so their change handlers do not
		/// write the values back into the object type.
		/// </summary>
		bool _setExportParams = true;
		#endregion

		#region Initialization

		readonly Autodesk.Revit.UI.UIDocument _uiDoc;
		private readonly LinkSigmaField _linkSigmaField;
		private SigmaTypeCodingScope _scope;

		/// <summary>
		/// Custom field definitions per library key. They are filled only when the custom-field
		/// feature is supported and are read when a link field is picked from a dropdown.
		/// </summary>
		private Dictionary<string, SigmaConnectorCustomFieldDefinitionCollection> _customFields = new Dictionary<string, SigmaConnectorCustomFieldDefinitionCollection>();
		/// <summary>
		/// Last link field picked in any tab's dropdown, or null for an unknown name. The event
		/// handler reads it through SigmaTypeCoding_LinkSigmaField after the SetSigmaLinkField
		/// event.
		/// </summary>
		private LinkSigmaField _typeCoding_LinkSigmaField = null;
		private bool _typeCoding_UpdateAfterExport = false;

		/// <summary>
		/// modeless dialog UI
		/// </summary>
		public SigmaTypeCodingPage(Autodesk.Revit.UI.UIDocument uiDoc, LinkSigmaField linkSigmaField)
		{
			InitializeComponent();

			// make sure the window belongs to the same process as the Revit UI
			IWin32Window parent = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);

			// set the owner
			WindowInteropHelper wndHelper = new WindowInteropHelper(this)
			{
				Owner = parent.Handle
			};

			// Centering on the owner works because the owner handle was set to the Revit main
			// window just above.
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			_uiDoc = uiDoc;
			_selectedIsTypeCoded = SigmaTypeCodingSelected.Empty;
			_linkSigmaField = linkSigmaField;

			// Bindings in the XAML resolve against this window's own properties.
			this.DataContext = this;
			// Goes through the property setter, so constructing the window already posts a
			// SetSelected request to the event handler.
			SigmaTypeCoding_Scope = SigmaTypeCodingScope.ObjectType;
		}

		private void SigmaTypeCoding_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			SigmaTypeCoding_SetContextMenu();
		}

		/// <summary>
		/// Refreshing on each activation keeps the context menu and buttons in line with the
		/// current flags.
		/// </summary>
		private void SigmaTypeCoding_Activated(object sender, EventArgs e)
		{
			SigmaTypeCoding_SetContextMenu();
		}

		private void SigmaTypeCoding_Unloaded(object sender, RoutedEventArgs e)
		{
			// Notify that the form is terminating. This will free the handler and reset flags
			SigmaTypeCodingCommand.EventHandler.Stop();
		}

		/// <summary>
		/// The scope selector is enabled only when the config names a non-empty
		/// ElementCostReferenceParameter. Otherwise it stays disabled at the ObjectType scope set
		/// in the constructor.
		/// </summary>
		public void EnableInstanceCoding(ExportConfiguration.ExportConfiguration config, ExportConfigurationData exportConfigurationData)
		{
			gridScope.IsEnabled = (config.ElementCostReferenceParameter != null) && (!string.IsNullOrEmpty(config.ElementCostReferenceParameter.Value));
			_config = config;
			_exportConfigurationData = exportConfigurationData;
		}

		public SigmaTypeCodingScope SigmaTypeCoding_Scope
		{
			get
			{
				return _scope;
			}
			set
			{
				// Every assignment, even of the same value, posts SetSelected so the panels are
				// rebuilt for the new scope.
				_scope = value;
				SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetSelected, null);
			}
		}

		private bool AllowUpdateCoding
		{
			get
			{
				// there can only be whole object types
				if (_selectedIsTypeCoded == SigmaTypeCodingSelected.Empty || _selectedIsTypeCoded == SigmaTypeCodingSelected.None || _tv.SelectedItem == null)
					return false;

				// Update needs an existing coding, so a first coding never goes through here. It
				// is applied directly by SelectedItemChanged while the flag is None.
				var element = (_tv.SelectedItem as TreeViewItem).Tag as SigmaElement;
				// item has to be code on a sub-level
				if (string.IsNullOrEmpty(element.Link))
					return false;

				// 0.7.0.14 change 1 -> (!=)
				if ((_selectedIsTypeCoded == SigmaTypeCodingSelected.Unique) && (element.LibraryKey == _selectedElementLibraryKey) && (element.Link == _selectedElementTypeCode))
					return false;

				// Example: the element is coded Unique with key K and link L. Selecting node K/L
				// returns false, so there is nothing to update, while any other coded node returns
				// true.
				return true;
			}
		}

		private bool AllowRemoveCoding
		{
			get
			{
				// Remove is allowed for any coded state, whatever node is selected.
				return !(_selectedIsTypeCoded == SigmaTypeCodingSelected.Empty || _selectedIsTypeCoded == SigmaTypeCodingSelected.None);
			}
		}

		private string SelectedIndexToLibraryKey
		{
			get
			{
				// Reverse lookup of the current tc index. A linear search is enough because there
				// is one entry per library tab.
				foreach (var key in _tabIndex.Keys)
					if (_tabIndex[key] == tc.SelectedIndex)
						return key;

				// with version 0.6.0.0 only DefaultLibraryKey is still supported
				return RevitUtilities.DefaultLibraryKey;
			}
		}

		/// <summary>
		/// Only root items get the Expanded handler. TreeViewItem.Expanded is a bubbling routed
		/// event, so expansions of nested items also reach it, and the handler uses e.Source to
		/// find the expanded node.
		/// </summary>
		private TreeViewItem CreateTreeItem(SigmaElement element, bool root)
		{
			var item = new TreeViewItem();

			if (root)
				item.Expanded += new RoutedEventHandler(SigmaTypeCoding_TreeViewItemExpanded);

			// Nodes without a Link are group nodes and show only their text. Linked nodes also
			// show unit, cost and link.
			if (string.IsNullOrEmpty(element.Link))
			{
				item.Header = element.Text;
			}
			else
			{
				// Example: Text "Wall", Unit "m2", UnitCost 12.5, Link "1.2" gives "1.2 Wall [m2]
				// [12.50]". A zero cost adds nothing, and the link prefix is left out when it
				// equals the text ignoring case.
				var sb = new StringBuilder(element.Text);

				// add unit if assigned
				if (!string.IsNullOrEmpty(element.Unit))
					sb.AppendFormat(" [{0}]", element.Unit);

				// add unit cost if assigned
				if (Math.Abs(element.UnitCost) > double.Epsilon)
					sb.AppendFormat(" [{0}]", element.UnitCost.ToString("F2"));

				// add link information
				string link = element.Link;
				if (string.IsNullOrEmpty(link) || link.Equals(element.Text, StringComparison.InvariantCultureIgnoreCase))
					item.Header = sb;
				else
					item.Header = string.Format("{0} {1}", link, sb);
			}

			// Every selection and expansion handler reads the SigmaElement back from Tag.
			item.Tag = element;

			// add temporary dummy item for lazy loading
			item.Items.Add("Loading...");

			return item;
		}

		/// <summary>
		/// Rebuilds a copy of the ex expander and the gr grid for a new tab, copying column widths
		/// and row heights. Each Label starts a new row in column 1, and each ComboBox or CheckBox
		/// goes into column 2 of the current Label's row; other children are not copied.
		/// </summary>
		private Expander CreateExpander(ref ComboBox cmb, ref CheckBox chk)
		{
			var ret = new Expander()
			{
				Header = this.ex.Header,
				VerticalAlignment = this.ex.VerticalAlignment,
				Margin = this.ex.Margin
			};

			var grid = new System.Windows.Controls.Grid();

			for (int i = 0; i < this.gr.ColumnDefinitions.Count; i++)
			{
				var cd = new System.Windows.Controls.ColumnDefinition()
				{
					Width = this.gr.ColumnDefinitions[i].Width,
				};
				grid.ColumnDefinitions.Add(cd);
			}

			for (int i = 0; i < this.gr.RowDefinitions.Count; i++)
			{
				var rd = new System.Windows.Controls.RowDefinition()
				{
					Height = this.gr.RowDefinitions[i].Height,
				};
				grid.RowDefinitions.Add(rd);
			}

			// Starts at -1 so the first Label increments it to row 0.
			int row = -1;
			int col = 0;
			foreach (var child in this.gr.Children)
			{
				UIElement elem = null;

				System.Windows.Controls.Label label = child as System.Windows.Controls.Label;
				if (label != null)
				{
					elem = new System.Windows.Controls.Label()
					{
						Content = label.Content,
						Height = label.Height,
						VerticalAlignment = label.VerticalAlignment,
					};

					row = row + 1;
					col = 1;
				}
				else
				{
					ComboBox combobox = child as ComboBox;
                    if (combobox != null)
                    {
						// The new combo box and check box are handed back through ref so
						// InitializeOptions can fill them. They get the same handlers as the
						// originals.
						cmb = new ComboBox()
						{
							VerticalAlignment = combobox.VerticalAlignment
						};
						cmb.DropDownClosed += this.CmbSigmaLinkField_DropDownClosed;
						elem = cmb;
                        col = 2;
                    }
                    else
                    {
						CheckBox checkbox = child as CheckBox;
						if (checkbox != null)
						{
							chk = new CheckBox()
							{
								VerticalAlignment = checkbox.VerticalAlignment
							};
							chk.Checked += this.ChkUpdateAfterExport_ValueChanged;
							chk.Unchecked += this.ChkUpdateAfterExport_ValueChanged;
							elem = chk;
							col = 2;
						}
					}
				}

				if (elem != null)
				{
					Grid.SetColumn(elem, col);
					Grid.SetRow(elem, row);
					grid.Children.Add(elem);
				}
			}

			ret.Content = grid;

			return ret;
		}

		/// <summary>
		/// In both branches a root node for the project is appended to _tv, which ends up pointing
		/// at the newest library's tree. Registering the same library key twice makes
		/// Dictionary.Add throw ArgumentException.
		/// </summary>
		public void SigmaTypeCoding_InitializeTreeView(Guid guid, string libraryKey, ISigmaProject sigmaProject, TypeCodingLib typeCodingLib)
		{
			if (!SigmaTypeCoding_Initialized)
			{
				// add this library key with tab index 0
				_tabIndex.Add(libraryKey, 0);

				_tv = tv;
				_tv.Items.Clear();

				_guid = guid;

				// initialize options: cmbSigmaLinkField, chkUpdateAfterExport
				InitializeOptions(libraryKey, typeCodingLib, cmbSigmaLinkField, chkUpdateAfterExport);

				// make first expander visible ...
				ex.Visibility = Visibility.Visible;
			}
			else
			{
				// add this library key with last tab index
				_tabIndex.Add(libraryKey, tc.Items.Count);

				// combo box linking field
				System.Windows.Controls.ComboBox cmb = null;
				// checkbox update after export
				CheckBox chk = null;

				// add panel and treeview
				var gridPanel = new System.Windows.Controls.Grid();

				// Row 0 is sized to the expander, and row 1 keeps the default star height, so the
				// tree fills the rest.
				var tmpRow = new System.Windows.Controls.RowDefinition() { Height = GridLength.Auto };
				gridPanel.RowDefinitions.Add(tmpRow);
				tmpRow = new System.Windows.Controls.RowDefinition();
				gridPanel.RowDefinitions.Add(tmpRow);

				var newOption_Expander = CreateExpander(ref cmb, ref chk);
				Grid.SetRow(newOption_Expander, 0);
				gridPanel.Children.Add(newOption_Expander);

				// Sharing tv's resources lets the TypeCodeUpdateContext and TypeCodeRemoveContext
				// menu lookups in SetContextMenu work for added trees as well.
				var newTreeView = new TreeView()
				{
					Resources = tv.Resources,
					Margin = tv.Margin
				};
				newTreeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(SigmaTypeCoding_SelectedItemChanged);
				Grid.SetRow(newTreeView, 1);
				gridPanel.Children.Add(newTreeView);

				var tabItem = new System.Windows.Controls.TabItem();
				// With one tab already present, the new tab gets index 1 and the header "Library
				// 2".
				tabItem.Header = string.Format("Library {0}", (tc.Items.Count + 1).ToString());
				tabItem.Content = gridPanel;
				// SigmaTypeCoding_SelectionChanged reads the tree back from this Tag for every tab
				// except index 0.
				tabItem.Tag = newTreeView;

				tc.Items.Add(tabItem);

				// initialize options: cmbSigmaLinkField, chkUpdateAfterExport
				InitializeOptions(libraryKey, typeCodingLib, cmb, chk);

				_tv = newTreeView;
			}

			var itemCollection = _tv.Items;
			var element = new SigmaElement
			{
				Project = sigmaProject,
				Text = sigmaProject.RootItem["Text"],
				LibraryKey = libraryKey
			};

			itemCollection.Add(CreateTreeItem(element, true));
		}

		/// <summary>
		/// Runs once per node, recognised by the single string placeholder. The placeholder is
		/// cleared before loading, so a load that throws leaves the node empty and it is not
		/// retried. The link field comes from the library's stored settings and falls back to the
		/// window's default when unset or unnamed.
		/// </summary>
		private void SigmaTypeCoding_TreeViewItemExpanded(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Controls.TreeViewItem item = e.Source as System.Windows.Controls.TreeViewItem;

			// check for lazy loading item
			if (item.Items.Count == 1 && (item.Items[0] is string))
			{
				item.Items.Clear();

				try
				{
					var element = item.Tag as SigmaElement;
					var sigmaItem = element.Project.FindItemByPosition(element.Position);
					if (sigmaItem != null)
					{
						// load child items
						var linkSigmaField = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, _uiDoc.Document).TypeCodingLibs[element.LibraryKey].LinkSigmaField;
						if ((linkSigmaField == null) || string.IsNullOrEmpty(linkSigmaField.Name))
							linkSigmaField = this._linkSigmaField;

						foreach (var child in element.LoadElements(element.Project, element.LibraryKey, sigmaItem, linkSigmaField))
							item.Items.Add(CreateTreeItem(child, false));
					}
				}
				catch { }
			}
		}
        #endregion

		#region Tab handling

		public bool SigmaTypeCoding_Initialized
		{
			get
			{
				// True once at least one library has been registered by
				// SigmaTypeCoding_InitializeTreeView.
				return _tabIndex.Count > 0;
			}
		}

		public bool SigmaTypeCoding_HideElements
		{
			get
			{
				// IsChecked is nullable, so an indeterminate state reads as false.
				return cbHideElements.IsChecked == true;
			}
			set
			{
				cbHideElements.IsChecked = value;
			}
		}

		public bool SigmaTypeCoding_ReflectInTreeview
		{
			get
			{
				// As above, a null IsChecked reads as false.
				return cbReflectInTreeview.IsChecked == true;
			}
			set
			{
				cbReflectInTreeview.IsChecked = value;
			}
		}

		private void SigmaTypeCoding_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			try
			{
				// Index 0 is the tv tree; every later tab carries its tree in TabItem.Tag.
				if (tc.SelectedIndex == 0)
				{
					_tv = tv;
				}
				else
				{
					var tabItem = tc.SelectedItem as System.Windows.Controls.TabItem;
					_tv = tabItem.Tag as TreeView;
				}

				_selectedElementLibraryKey = SelectedIndexToLibraryKey;

				SigmaTypeCoding_SetContextMenu();
			}
			catch (System.Exception ex)
			{
				ShowMessageAndSendBugReport(ex);
			}
		}

		#endregion
		
		#region TreeView selection
		
		/// <summary>
		/// Does nothing while _enabled is false. Otherwise the sender becomes the active tree. If
		/// the element has no coding (None) and the new node carries a Link, coding is applied at
		/// once and the node is refocused and reselected.
		/// </summary>
		private void SigmaTypeCoding_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (_enabled)
			{
				// update treeview
				_tv = sender as TreeView;

				SigmaTypeCoding_SetContextMenu();
				
				var item = _tv.SelectedItem as TreeViewItem;
				if (_selectedIsTypeCoded == SigmaTypeCodingSelected.None && !string.IsNullOrEmpty((item?.Tag as SigmaElement)?.Link))
				{
					SigmaTypeCoding_ApplyCoding(sender, e);
					item.Focus();
					item.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// Returns early until a library exists. Panel cases: in instance scope or with nothing
		/// selected only pnlConfig shows. With no config or a null id everything is hidden.
		/// Otherwise grdConfig shows, plus pnlExport when a matching object type is found.
		/// </summary>
		public void SigmaTypeCoding_SetSelected()
		{
			if (!SigmaTypeCoding_Initialized)
				return;

			try
			{
				// set flags
				_selectedIsTypeCoded = SigmaTypeCodingCommand.EventHandler.IsSelectedTypeCoded(_uiDoc, out _selectedElementLibraryKey, out _selectedElementTypeCode);
				var itemId = SigmaTypeCodingCommand.EventHandler.SelectedElementInfo(_uiDoc, out string familyName, out string typeName, out string elementId, out _selectedElement);
				
				// show information
				tbSelectedFamily.Content = familyName;
				tbSelectedType.Content = typeName;
				tbSelectedElement.Content = elementId;

				// set default settings
				_selectedObjectType = null;

				// if Instance or nothing selected
				if ((_scope == SigmaTypeCodingScope.Instance) || (itemId == ElementId.InvalidElementId))
				{
					grdConfig.Visibility = Visibility.Hidden;
					pnlConfig.Visibility = Visibility.Visible;
					pnlExport.Visibility = Visibility.Hidden;

				}
				else if ((_config == null) || (itemId == null))
				{
					grdConfig.Visibility = Visibility.Hidden;
					pnlConfig.Visibility = Visibility.Hidden;
					pnlExport.Visibility = Visibility.Hidden;
				}
				else
				{
					cmbQuantityField.Items.Clear();
					cmbUnit.Items.Clear();

					foreach (var category in _config.Categories.Values)
					{
						foreach (ExportObjectType objectType in category.ObjectTypes.Values)
						{
							// The first object type with a matching id ends the inner loop. The
							// outer loop then stops after filling the controls from it.
							if (objectType.Id == itemId.IntegerValue)
							{
								// WORKAROUND: in some cases the export-configuration is invalid, just don't know why yet!
								if (objectType.AvailableParameters.Count == 0)
									this._exportConfigurationData.InsertElement(_selectedElement, _config);

								_selectedObjectType = objectType;
								break;
							}
						}

						// check and store potential export file
						if (_selectedObjectType != null)
						{
							// The quantity list holds only parameters accepted by
							// QuantityFields.IsValid. Units are listed only for the parameter
							// whose name equals the stored quantity field, ignoring case.
							string exportQuantityField = _selectedObjectType.ExportQuantityField;
							foreach (var parameter in _selectedObjectType.AvailableParameters.Values)
							{
								// check for supported quantity fields
								if (_config.QuantityFields.IsValid(parameter.Name))
								{
									cmbQuantityField.Items.Add(parameter.Name);

									if (string.Compare(parameter.Name, exportQuantityField, StringComparison.InvariantCultureIgnoreCase)==0)
									{
										foreach (var unit in parameter.AvailableUnits)
											cmbUnit.Items.Add(unit.ToString());
									}
								}
							}

							// JIRA 158
							_setExportParams = false;

							// Without the cleared flag, selecting the quantity field below would
							// fire CmbQuantityField_SelectionChanged, which rewrites the field and
							// resets the unit to Default. The finally block restores the flag even
							// if an assignment throws.
							try
							{
								cmbQuantityField.SelectedItem = exportQuantityField;
								// The formula button is active only for the literal quantity field
								// "Formula", and its tooltip reads as formula=unit.
								btnQuantityFormula.IsEnabled = exportQuantityField == "Formula";
								btnQuantityFormula.ToolTip = btnQuantityFormula.IsEnabled ? _selectedObjectType.ExportFormula + "=" + _selectedObjectType.ExportUnit.ToString() : "";
								cmbUnit.SelectedItem = _selectedObjectType.ExportUnit.ToString();
								// When all categories are exported, the box is forced checked and
								// locked.
								cbExport.IsChecked = _config.ExportAllCategories || _selectedObjectType.Export;
								cbGrouping.IsChecked = _selectedObjectType.Grouping;

								cbExport.IsEnabled = !_config.ExportAllCategories;
							}
							finally
							{
								_setExportParams = true;
							}

							break;
						}
					}

					grdConfig.Visibility = Visibility.Visible;
					pnlConfig.Visibility = Visibility.Hidden;
					pnlExport.Visibility = (_selectedObjectType != null) ? Visibility.Visible : Visibility.Hidden;
				}

				SigmaTypeCoding_SetContextMenu();
			}
			catch (System.Exception ex)
			{
				ShowMessageAndSendBugReport(ex);
			}
		}
		
		#endregion	

		#region Event handling

		/// <summary>
		/// Show window (if it was hidden).
		/// </summary>
		public void SigmaTypeCoding_UnhideWindow()
		{
			// pnlExport is only made visible when _selectedObjectType was found, which is what
			// lets the export flag be re-read here without a null check.
			this.Visibility = Visibility.Visible;

			// update export flag
			if (pnlExport.Visibility == Visibility.Visible)
			{
				cbExport.IsChecked = _config.ExportAllCategories || _selectedObjectType.Export;
				cbExport.IsEnabled = !_config.ExportAllCategories;
			}
		}

		/// <summary>
		/// Clearing the unit list and then selecting the Default unit text each raise
		/// CmbUnit_SelectionChanged, so ExportUnit ends up rewritten from whatever is selected
		/// last.
		/// </summary>
		private void CmbQuantityField_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if ((_setExportParams) && (_selectedObjectType != null))
			{
				string currentValue = null;
				if (cmbQuantityField.SelectedItem != null)
					currentValue = cmbQuantityField.SelectedItem.ToString();

				_selectedObjectType.ExportQuantityField = currentValue;
				btnQuantityFormula.IsEnabled = currentValue == "Formula";
				btnQuantityFormula.ToolTip = btnQuantityFormula.IsEnabled ? _selectedObjectType.ExportFormula + "=" + _selectedObjectType.ExportUnit.ToString() : "";

				cmbUnit.Items.Clear();
				foreach (var parameter in _selectedObjectType.AvailableParameters.Values)
				{
					if (string.Compare(parameter.Name, currentValue, StringComparison.InvariantCultureIgnoreCase)==0)
					{
						foreach (var unit in parameter.AvailableUnits)
							cmbUnit.Items.Add(unit.ToString());
						break;
					}
				}

				cmbUnit.SelectedItem = ExportUnits.Default.ToString();
			}
		}

		private void CmbQuantityField_FormulaButtonClick(object sender, RoutedEventArgs e)
		{
			// The dialog gets the inverted grouping flag. Only an OK result writes the formula and
			// unit back, and cancelling leaves the object type unchanged.
			var exportFormulaForm = new ExportFormulaForm(_selectedElement, _selectedObjectType, !_selectedObjectType.Grouping)
			{
				Owner = this,
				QuantityFormula = _selectedObjectType.ExportFormula
			};

			if (exportFormulaForm.ShowDialog() == true)
			{
				_selectedObjectType.ExportFormula = exportFormulaForm.QuantityFormula;
				_selectedObjectType.ExportUnit = exportFormulaForm.ExportUnit;

				btnQuantityFormula.ToolTip = _selectedObjectType.ExportFormula + "=" + exportFormulaForm.ExportUnit.ToString();
			}
		}

		private void CmbUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Converts the selected text with StringToExportUnit, passing null when nothing is
			// selected.
			if ((_setExportParams) && (_selectedObjectType != null))
				_selectedObjectType.ExportUnit = ExportConfiguration.ExportConfiguration.StringToExportUnit((cmbUnit.SelectedItem != null) ? cmbUnit.SelectedItem.ToString() : null);
		}

		/// <summary>
		/// Updates the export flag of the selected object type.
		/// </summary>
		private void SigmaTypeCoding_SetExport(object sender, RoutedEventArgs e)
		{
			if ((_setExportParams) && (_selectedObjectType != null))
			{
				// Only unchecking propagates to the category; checking the box never sets the
				// category's Export back to true.
				_selectedObjectType.Export = (cbExport.IsChecked.HasValue && cbExport.IsChecked.Value);

				// if objecttype is not activ also deactivate category ! keep overall active otherwise
				if(_selectedObjectType.Export == false)
				{
					_selectedObjectType.Category.Export = false;
				}
			}
		}

		/// <summary>
		/// Updates the grouping flag of the selected object type.
		/// </summary>
		private void SigmaTypeCoding_SetGrouping(object sender, RoutedEventArgs e)
		{
			if ((_setExportParams) && (_selectedObjectType != null))
			{
				// When grouping is switched on and no groupings exist, the "Type Name" parameter
				// is added with the wildcard list "*". If no such parameter exists, nothing is
				// added.
				_selectedObjectType.Grouping = (cbGrouping.IsChecked.HasValue && cbGrouping.IsChecked.Value);

				if (_selectedObjectType.Grouping == false) 
				{
					_selectedObjectType.Grouping = false;
				}
				else if (_selectedObjectType.ParameterGroupings.Count() == 0)
				{
					// when user wants to add grouping, add the parameteGrouping "Type Name"
					var parameterGrouping = _selectedObjectType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
					if (parameterGrouping != null)
						_selectedObjectType.ParameterGroupings.Add((parameterGrouping, new System.Collections.Generic.List<string>() { "*" }));
				}

				// Any grouping change made while UpdateSigmaFile is set clears both the file name
				// and that flag.
				if (_config.UpdateSigmaFile)
				{
					_config.SigmaFileName = string.Empty;
					_config.UpdateSigmaFile = false;
				}
			}
		}
		
		/// <summary>
		/// Sets ContextMenu depenedent on item coding.
		/// </summary>
		private void SigmaTypeCoding_SetContextMenu()
		{
			// Before any tab handling, _tv is still null, so the first tree is used.
			if (_tv == null)
				_tv = tv;

			// The update menu takes precedence over the remove menu when both are allowed. The
			// buttons use the same two predicates.
			if (AllowUpdateCoding)
				_tv.ContextMenu = _tv.Resources["TypeCodeUpdateContext"] as System.Windows.Controls.ContextMenu;
			else if (AllowRemoveCoding)
				_tv.ContextMenu = _tv.Resources["TypeCodeRemoveContext"] as System.Windows.Controls.ContextMenu;
			else
				_tv.ContextMenu = null;

			updateButton.IsEnabled = AllowUpdateCoding;
			removeButton.IsEnabled = AllowRemoveCoding;
		}

		/// <summary>
		/// Create, update, or delete instance code which corresponds to TypeCodeLib.TypeCode.
		/// </summary>
		private void SigmaTypeCoding_ApplyCoding(object sender, RoutedEventArgs e)
		{
			// Before coding, the export unit is checked against the library node's unit. The Revit
			// unit is ExportUnit, or the quantity field's default display unit when ExportUnit is
			// Default, and it is mapped through UnitTranslations. On a mismatch, Cancel aborts
			// without coding, Yes edits the rule and No codes without touching the rules.
			try
			{
				var element = (_tv.SelectedItem as TreeViewItem).Tag as SigmaElement;
				if (element != null)
				{
					var item = element.Project.FindItemByPosition(element.Position);
					if (item != null)
					{
						if (_selectedObjectType != null)
						{
							// create, update, or delete instance code which corresponds to TypeCodeLib.TypeCode
							string revitUnit;
							string sigmaUnit = string.Empty;

							// retrieve Revit Unit from export settings
							if (_selectedObjectType.ExportUnit != ExportUnits.Default)
								revitUnit = _selectedObjectType.ExportUnit.ToString();
							else
								revitUnit = _config.QuantityFields.DefaultDisplayUnitTypeName(_selectedObjectType.ExportQuantityField);

							// retrieve Sigma unit from unit translation
							if (_config.UnitTranslations.ContainsKey(revitUnit))
								sigmaUnit = _config.UnitTranslations[revitUnit];
							else
								sigmaUnit = revitUnit;

							// compare Revit and Sigma units
							if (sigmaUnit != element.Unit)
							{
								string msg;

								// create message, whether unit translation should be added, updated, or removed
								if (_config.UnitTranslations.ContainsKey(revitUnit))
								{
									// A rule exists but the Revit unit already equals the library
									// unit, so the prompt offers to remove the rule.
									if (revitUnit == element.Unit)
										msg = string.Format("An unit-translation-rule exist:\n\n{0} -> {1}\n\nHowever, the Revit and the Library units are identical!\n\nDo you want to remove this rule?", revitUnit, sigmaUnit);
									else
										msg = string.Format("The units doesn't match:\n\n{0} -> {1}\n\nHowever, an existing unit-translation-rule exists:\n\n{0} -> {2}\n\nDo you want to replace this rule?", revitUnit, element.Unit, sigmaUnit);
								}
								else
								{
									msg = string.Format("The units doesn't match:\n\n{0} -> {1}\n\nDo you want to create an unit-translation-rule?", revitUnit, element.Unit);
								}

								// check for unit translation
								switch (System.Windows.MessageBox.Show(msg, "Unit mismatch", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question))
								{
									case MessageBoxResult.Cancel:
										return;
									case MessageBoxResult.Yes:
										// key exist already?
										if (_config.UnitTranslations.ContainsKey(revitUnit))
										{
											// units the same? => remove key
											if (revitUnit == element.Unit)
												_config.UnitTranslations.Remove(revitUnit);
											// => update value
											else
												_config.UnitTranslations[revitUnit] = element.Unit;
										}
										else
											_config.UnitTranslations.Add(revitUnit, element.Unit);
										break;
								}
							}
						}

						// The flags are updated right after posting, so this node now blocks
						// update (same key and link) while remove stays enabled.
						SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.ApplyCoding, null, item, element);

						// update flags
						_selectedIsTypeCoded = SigmaTypeCodingSelected.Unique;
						_selectedElementLibraryKey = element.LibraryKey;
						_selectedElementTypeCode = element.Link;
					}
				}

				SigmaTypeCoding_SetContextMenu();
			}
			catch (System.Exception ex)
			{
				ShowMessageAndSendBugReport(ex);
			}
		}

		/// <summary>
		/// Removes instance code which corresponds to TypeCodeLib.TypeCode.
		/// </summary>
		private void SigmaTypeCoding_RemoveCoding(object sender, RoutedEventArgs e)
		{
			try
			{
				// Resetting the flag to None means the next linked node the user selects is coded
				// automatically by SelectedItemChanged.
				SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.RemoveCoding, null);

				// update flags
				_selectedIsTypeCoded = SigmaTypeCodingSelected.None;
				_selectedElementLibraryKey = SelectedIndexToLibraryKey;
				_selectedElementTypeCode = string.Empty;

				SigmaTypeCoding_SetContextMenu();
			}
			catch (System.Exception ex)
			{
				ShowMessageAndSendBugReport(ex);
			}
		}

		/// <summary>
		/// Update element visibility
		/// </summary>
		private void SigmaTypeCoding_SetVisibility(object sender, RoutedEventArgs e)
		{
			SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetVisibity, null);
		}

		/// <summary>
		/// Update tracking flag
		/// </summary>
		private void SigmaTypeCoding_SetTracking(object sender, RoutedEventArgs e)
		{
			SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetTracking, null);
		}
		
		/// <summary>
		/// Show and if required expand nodes in tree view.
		/// </summary>
		/// <param name="sigmaItem">the sigma item whose parent are to expand</param>
		public void SigmaTypeCoding_SelectItemInTreeview(string libraryKey, ISigmaItem sigmaItem)
		{
			// _enabled is cleared so the programmatic selection below does not apply coding, and
			// finally restores it. With an item, Position is walked as 1-based indices split on
			// '.'; for example "2.3." expands the root, descends to child 1, then to child 2, and
			// the empty last part selects that node. Without an item, the walk goes up from the
			// current selection to the nearest node with no Link.
			try
			{
				_enabled = false;

				if (sigmaItem != null)
				{
					tc.SelectedIndex = _tabIndex[libraryKey];

					// _tv is read right after the tab index changes, so it must already point at
					// that tab's tree.
					var item = (TreeViewItem)_tv.Items.GetItemAt(0);
					item.IsExpanded = true;

					foreach (string currentPosition in sigmaItem["Position"].Split('.'))
					{
						if (currentPosition == "")
						{
							item.IsSelected = true;
							item.BringIntoView();
							break;
						}

						int currentIndex = int.Parse(currentPosition) - 1;
						// Setting IsExpanded raises Expanded, and the lazy loader fills the
						// children synchronously before GetItemAt reads them.
						item.IsExpanded = true;

						item = (TreeViewItem)item.Items.GetItemAt(currentIndex);
					}
				}
				else
				{
					// find next upper level
					var searchItem = (TreeViewItem)_tv.SelectedItem;
					while ((searchItem != null) && (searchItem.Tag != null))
					{
						if (string.IsNullOrEmpty((searchItem.Tag as SigmaElement).Link))
						{
							searchItem.IsSelected = true;
							break;
						}

						searchItem = (TreeViewItem)searchItem.Parent;
					}
				}

				// update context
				SigmaTypeCoding_SetContextMenu();

			}
			finally
			{
				_enabled = true;
			}
		}

		#endregion

		#region Error

		public void ShowMessage(string msg)
		{
			System.Windows.MessageBox.Show(this, msg, "5D Type Coding");
		}

		/// <summary>
		/// Shows error message and open bug report.
		/// </summary>
		/// <param name="ex">exception</param>
		public void ShowMessageAndSendBugReport(Exception ex)
		{
			ShowMessageAndSendBugReport("Revit", ex);
		}

		public void ShowMessageAndSendBugReport(string origin, Exception ex)
		{
			// The message starts with the origin, e.g. "Revit encountered an unexpected
			// condition:" followed by the exception message.
			RevitUtilities.ShowMessageAndSendBugReport(this, "5D Type Coding", string.Format("{0} encountered an unexpected condition:\n\n{1}", origin, ex.Message), ex);
		}

		#endregion

		/// <summary>
		/// Link choices start as Number and Text. When the feature is supported, custom field
		/// display names are added without duplicates and the list is sorted. The library's stored
		/// link field is preselected, falling back to the window default. For check boxes made by
		/// CreateExpander, setting IsChecked to true already raises
		/// ChkUpdateAfterExport_ValueChanged.
		/// </summary>
		private void InitializeOptions(string libraryKey, TypeCodingLib typeCodingLib, ComboBox cmb, CheckBox chk)
        {
			// cmbSigmaLinkField
			var listLinkFields = new System.Collections.Generic.List<string> { "Number", "Text" };
			if (SigmaRevitToolsApplication.SupportedFeatures.TypeCodingWithCustomField == true)
            {
				_customFields.Add(libraryKey, new SigmaConnectorCustomFieldDefinitionCollection(SigmaRevitToolsApplication.Sigma, typeCodingLib.FileName));
				foreach (var customField in _customFields[libraryKey])
				{
					if (!listLinkFields.Contains(customField.DisplayName))
						listLinkFields.Add(customField.DisplayName);
				}
			}
			listLinkFields.Sort();
			cmb.ItemsSource = listLinkFields;

			if ((typeCodingLib.LinkSigmaField != null) && !string.IsNullOrEmpty(typeCodingLib.LinkSigmaField.Name))
				cmb.Text = typeCodingLib.LinkSigmaField.Name;
			else
				cmb.Text = this._linkSigmaField.Name;

			// chkUpdateAfterExport
			chk.IsChecked = typeCodingLib.UpdateAfterExport;
		}

		/// <summary>
		/// Rebuilds only the active tree _tv and leaves _tabIndex unchanged, so the matching tab
		/// must be selected first.
		/// </summary>
		public void SigmaTypeCoding_ReInitializeTreeView(string libraryKey, ISigmaProject sigmaProject, TypeCodingLib typeCodingLib)
		{
			_tv.Items.Clear();

			var itemCollection = _tv.Items;
			var element = new SigmaElement
			{
				Project = sigmaProject,
				Text = sigmaProject.RootItem["Text"],
				LibraryKey = libraryKey
			};

			itemCollection.Add(CreateTreeItem(element, true));
		}

		private void CmbSigmaLinkField_DropDownClosed(object sender, EventArgs e)
		{
			// Runs on every close of the dropdown, even without a change. Number and Text map to
			// built-in fields. Other names are looked up among the custom fields of the library
			// that owns the root node of _tv, and an unknown name yields null.
			string link = ((System.Windows.Controls.ComboBox)sender).Text;
			if ((link == "Number") || (link == "Text"))
			{
				_typeCoding_LinkSigmaField = new LinkSigmaField(link);
			}
			else
			{
				var selectedElement = (SigmaElement)((TreeViewItem)_tv.Items[0]).Tag;
				SigmaConnectorCustomFieldDefinition customField = null;
				if (_customFields.ContainsKey(selectedElement.LibraryKey))
				{
					customField = _customFields[selectedElement.LibraryKey].GetFromDisplayName(link);
				}
				if (customField != null)
				{
					_typeCoding_LinkSigmaField = new LinkSigmaField(customField.Id, customField.DisplayName);
				}
				else
				{
					_typeCoding_LinkSigmaField = null;
				}
			}

			// update internal storage
			SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetSigmaLinkField, null);
		}

		public LinkSigmaField SigmaTypeCoding_LinkSigmaField
        {
			get
            {
				return _typeCoding_LinkSigmaField;
            }
		}

		private void ChkUpdateAfterExport_ValueChanged(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			// The value is cached here so the event handler can read it through
			// SigmaTypeCoding_UpdateAfterExport.
			_typeCoding_UpdateAfterExport = checkBox.IsChecked.Value;

			// update internal storage
			SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetUpdateAfterExport, null);
		}

		public bool SigmaTypeCoding_UpdateAfterExport
        {
			get
            {
				return _typeCoding_UpdateAfterExport;
            }
		}
	}
}
