/*
 * Hosts a Revit-owned WPF window for coding the Revit selection against one or more Sigma
 * libraries. Each library is shown as a lazily expanded tree. The first library fills the tree
 * built in XAML, and each later one gets a tab whose options controls are cloned from that layout.
 * Selection state from the command's event handler decides which panels show, whether a tree node
 * may be applied or removed, and which export settings of the matching configuration object type
 * can be edited here. Actions that touch the model go out through
 * SigmaTypeCodingCommand.EventHandler.ExecuteEvent with no payload or a Sigma item and element,
 * and values chosen in the options controls are exposed through public properties.
 * EnableInstanceCoding must supply the configuration before SigmaTypeCoding_SetSelected can fill
 * the export panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding
{
    public partial class SigmaTypeCodingPage : Window
    {
        /// <summary>
        /// Configuration whose object types, quantity fields and unit translations the export panel
        /// edits in place; it stays null until EnableInstanceCoding runs, and while it is null
        /// SetSelected hides every panel.
        /// </summary>
        ExportConfiguration.ExportConfiguration _config;
        /// <summary>
        /// Used only to insert the selected element into the configuration when its object type has
        /// no available parameters yet.
        /// </summary>
        ExportConfigurationData _exportConfigurationData;
        /// <summary>
        /// The tree that context menus, apply and lookups act on; it follows tab changes and the
        /// tree in which a node was last selected, and falls back to the XAML tree.
        /// </summary>
        TreeView _tv;
        /// <summary>
        /// Stored on the first initialization and passed by reference to the extensible storage
        /// lookup whenever a node is expanded.
        /// </summary>
        Guid _guid;

        /// <summary>
        /// Maps each library key to its tab index, with the first library at 0; its count doubles
        /// as the initialized flag, and registering the same key twice throws because
        /// Dictionary.Add rejects duplicates.
        /// </summary>
        private readonly Dictionary<string, int> _tabIndex = new();
        private readonly UIDocument _uiDoc;
        /// <summary>
        /// Library key and link of the coding found on the Revit selection, or of the last applied
        /// node; AllowUpdateCoding compares the selected tree node against both.
        /// </summary>
        private string _selectedElementLibraryKey;
        private string _selectedElementTypeCode;
        private SigmaTypeCodingSelected _selectedIsTypeCoded = SigmaTypeCodingSelected.None;
        private ExportConfiguration.ExportObjectType _selectedObjectType = null;
        private Element _selectedElement = null;
        /// <summary>
        /// Cleared while SigmaTypeCoding_SelectItemInTreeview moves the selection in code, so
        /// SelectedItemChanged does not treat that as a click that applies coding.
        /// </summary>
        private bool _enabled = true;
        /// <summary>
        /// Cleared while SetSelected loads the export controls, so their change handlers do not
        /// write the loaded values back into the object type.
        /// </summary>
        private bool _setExportParams = true;
        /// <summary>
        /// Fallback link field, used when a library has no link field of its own.
        /// </summary>
        readonly LinkSigmaField _linkSigmaField;
        SigmaTypeCodingScope _scope;
        /// <summary>
        /// Custom field definitions per library key, filled by InitializeOptions only when the
        /// custom-field feature is supported.
        /// </summary>
        private readonly Dictionary<string, AlviRia.Sigma.Connector.SigmaConnectorCustomFieldDefinitionCollection> _customFields = new();
        /// <summary>
        /// Link field chosen in a library's combo box; null when the chosen display name matches no
        /// custom field definition.
        /// </summary>
        LinkSigmaField _typeCoding_LinkSigmaField;
        bool _typeCoding_UpdateAfterExport = false;

        /// <summary>
        /// Wpf form constructor, stores the document and the link field
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <param name="linkSigmaField"></param>
        public SigmaTypeCodingPage(UIDocument uiDoc, LinkSigmaField linkSigmaField)
        {
            // Making Revit's main window the owner keeps this window tied to Revit and lets
            // CenterOwner place it over that window.
            InitializeComponent();

            IWin32Window revit_window = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            var helper = new WindowInteropHelper(this);
            helper.Owner = revit_window.Handle;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            _uiDoc = uiDoc;
            // Starts as Empty rather than None: in SelectedItemChanged, only None makes a plain
            // node click apply coding.
            _selectedIsTypeCoded = SigmaTypeCodingSelected.Empty;
            _linkSigmaField = linkSigmaField;
            // XAML bindings resolve against this window's own properties.
            DataContext = this;
            // Assigning through the property rather than the field also sends the SetSelected
            // action once during construction.
            SigmaTypeCoding_Scope = SigmaTypeCodingScope.ObjectType;
        }

        /// <summary>
        /// The context menu and buttons are rebuilt from the current fields whenever the window
        /// loads or is activated again.
        /// </summary>
        private void SigmaTypeCoding_Loaded(object sender, RoutedEventArgs e)
        {
            SigmaTypeCoding_SetContextMenu();
        }

        private void SigmaTypeCoding_Activated(object sender, EventArgs e)
        {
            SigmaTypeCoding_SetContextMenu();
        }

        private void SigmaTypeCoding_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the command's event handler when the window unloads.
            SigmaTypeCodingCommand.EventHandler.Stop();
        }

        public void EnableInstanceCoding(ExportConfiguration.ExportConfiguration config, ExportConfigurationData exportConfigurationData)
        {
            // The scope selector stays usable only when the configuration names a non-empty
            // element cost reference parameter.
            gridScope.IsEnabled = config.ElementCostReferenceParameter != null && !string.IsNullOrEmpty(config.ElementCostReferenceParameter.Value);
            _config = config;
            _exportConfigurationData = exportConfigurationData;
        }

        public SigmaTypeCodingScope SigmaTypeCoding_Scope
        {
            get { return _scope; }
            // Each assignment, including the one in the constructor, sends the SetSelected action
            // with no payload.
            set { _scope = value; SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetSelected, null, null, null, null); }
        }

        /// <summary>
        /// True only when the Revit selection is in a coded state other than Empty or None, a tree
        /// node is selected and carries a link, and that node is not the very coding already held.
        /// Example: a Unique coding of library "A" with link "1.2" and selected node A/1.2 gives
        /// false, while node A/1.3 gives true.
        /// </summary>
        private bool AllowUpdateCoding
        {
            get
            {
                if (_selectedIsTypeCoded == SigmaTypeCodingSelected.Empty ||
                    _selectedIsTypeCoded == SigmaTypeCodingSelected.None ||
                    _tv.SelectedItem == null)
                {
                    return false;
                }

                // Relies on every tree node being a TreeViewItem tagged with a SigmaElement, as
                // CreateTreeItem builds them.
                var element = (_tv.SelectedItem as TreeViewItem).Tag as SigmaElement;

                if (string.IsNullOrEmpty(element.Link))
                {
                    return false;
                }

                if (_selectedIsTypeCoded == SigmaTypeCodingSelected.Unique &&
                    element.LibraryKey == _selectedElementLibraryKey && element.Link == _selectedElementTypeCode)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Removal is offered for any coded state, even when no tree node is selected.
        /// </summary>
        private bool AllowRemoveCoding
        {
            get
            {
                return _selectedIsTypeCoded != SigmaTypeCodingSelected.Empty && _selectedIsTypeCoded != SigmaTypeCodingSelected.None;
            }
        }

        /// <summary>
        /// Reverse lookup of the selected tab's library key; when no registered index matches, as
        /// before initialization, it yields the default library key.
        /// </summary>
        private string SelectedIndexToLibraryKey
        {
            get
            {
                foreach (var kvp in _tabIndex)
                {
                    if (kvp.Value == tc.SelectedIndex) { return kvp.Key; }
                }
                return RevitUtilities.DefaultLibraryKey;
            }
        }

        /// <summary>
        /// Builds a node whose header is the text for unlinked elements. For linked ones the header
        /// is the link, then the text, unit and non-zero unit cost. Example: link "01.02", text
        /// "Wall", unit "m2", cost 12.5 gives "01.02 Wall [m2] [12.50]". When the link equals the
        /// text ignoring case, the link prefix is left out.
        /// </summary>
        private TreeViewItem CreateTreeItem(SigmaElement element, bool root)
        {
            TreeViewItem ti = new TreeViewItem();
            // Only the root gets the Expanded handler; TreeViewItem.Expanded bubbles, so
            // expansions of any descendant reach it, and the handler uses e.Source to find the
            // expanded node.
            if (root)
            {
                ti.Expanded += SigmaTypeCoding_TreeViewItemExpanded;
            }
            if (string.IsNullOrEmpty(element.Link))
            {
                ti.Header = element.Text;
            }
            else
            {
                StringBuilder header = new StringBuilder(element.Text);
                if (!string.IsNullOrEmpty(element.Unit))
                {
                    header.AppendFormat(" [{0}]", element.Unit);
                }
                // A cost of zero is left out; F2 formats with the current culture.
                if (Math.Abs(element.UnitCost) > double.Epsilon)
                {
                    header.AppendFormat(" [{0}]", element.UnitCost.ToString("F2"));
                }
                var prefix = element.Link;
                if (!string.IsNullOrEmpty(prefix) && !prefix.Equals(element.Text, StringComparison.InvariantCultureIgnoreCase))
                {
                    ti.Header = string.Format("{0} {1}", prefix, header);
                }
                else
                {
                    ti.Header = header;
                }
            }
            ti.Tag = element;
            // The placeholder string gives every node an expand arrow, and the Expanded handler
            // treats a single string child as "not loaded yet".
            ti.Items.Add("Loading...");

            return ti;
        }

        /// <summary>
        /// Clones the XAML expander ex and its grid gr for an extra library tab, since a WPF
        /// element can sit in only one place in the tree. The grid's column and row sizes are
        /// copied. Only labels, combo boxes and check boxes are recreated, and other children are
        /// skipped. Each label opens the next row in column 1, and a control that follows goes into
        /// column 2 of that row. The new combo box and check box come back through the ref
        /// parameters with their handlers already attached.
        /// </summary>
        private Expander CreateExpander(ref ComboBox cmb, ref CheckBox chk)
        {
            Expander xpander = new Expander
            {
                Header = ex.Header,
                VerticalAlignment = ex.VerticalAlignment,
                Margin = ex.Margin,
            };

            Grid grid = new Grid();
            for (int i = 0; i < gr.ColumnDefinitions.Count; i++)
            {
                ColumnDefinition colDef = new ColumnDefinition
                {
                    Width = gr.ColumnDefinitions[i].Width,
                };
                grid.ColumnDefinitions.Add(colDef);
            }
            for (int i = 0; i < gr.RowDefinitions.Count; i++)
            {
                RowDefinition rowDef = new RowDefinition
                {
                    Height = gr.RowDefinitions[i].Height,
                };
                grid.RowDefinitions.Add(rowDef);
            }

            // Starting at -1 puts the first label in row 0.
            int row = -1;
            int col = 0;

            foreach (var element in gr.Children)
            {
                UIElement uiElement = null;

                Label label = element as Label;
                if (label != null)
                {
                    Label copyLabel = new Label
                    {
                        Content = label.Content,
                        Height = label.Height,
                        VerticalAlignment = label.VerticalAlignment,
                    };
                    uiElement = copyLabel;
                    row++;
                    col = 1;
                }

                ComboBox comboBox = element as ComboBox;
                if (comboBox != null)
                {
                    cmb = new ComboBox
                    {
                        VerticalAlignment = comboBox.VerticalAlignment,
                    };

                    cmb.DropDownClosed += CmbSigmaLinkField_DropDownClosed;
                    uiElement = cmb;
                    col = 2;
                }

                CheckBox checkBox = element as CheckBox;
                if (checkBox != null)
                {
                    chk = new CheckBox
                    {
                        VerticalAlignment = checkBox.VerticalAlignment,
                    };

                    chk.Checked += ChkUpdateAfterExport_ValueChanged;
                    chk.Unchecked += ChkUpdateAfterExport_ValueChanged;
                    uiElement = chk;
                    col = 2;
                }

                if (uiElement != null)
                {
                    Grid.SetColumn(uiElement, col);
                    Grid.SetRow(uiElement, row);
                    grid.Children.Add(uiElement);
                }
            }

            xpander.Content = grid;

            return xpander;
        }

        /// <summary>
        /// The first call, when no library is registered, binds the XAML tree and options to the
        /// default library and shows the expander. Each later call builds a new tab: a grid with a
        /// cloned expander row and a tree row, whose tree shares the XAML tree's resources. Every
        /// call ends by adding one root node to the target tree. Example: if tc holds only the
        /// default tab, the next library gets index 1 and the header "Library 2".
        /// </summary>
        public void SigmaTypeCoding_InitializeTreeView(Guid guid, string libraryKey, global::Sigma.ISigmaProject sigmaProject, TypeCodingLib typeCodingLib)
        {
            TreeView target = tv;
            if (!SigmaTypeCoding_Initialized)
            {
                // default library
                _tabIndex.Add(libraryKey, 0);
                _tv = tv;
                _tv.Items.Clear();
                _guid = guid;

                InitializeOptions(libraryKey, typeCodingLib, cmbSigmaLinkField, chkUpdateAfterExport);

                ex.Visibility = Visibility.Visible;
            }
            else
            {
                // tab control libraries
                _tabIndex.Add(libraryKey, tc.Items.Count);

                ComboBox comboBox = null;
                CheckBox checkBox = null;

                Grid grid = new Grid();
                RowDefinition rowDef = new RowDefinition
                {
                    Height = GridLength.Auto
                };
                grid.RowDefinitions.Add(rowDef);
                rowDef = new RowDefinition();
                grid.RowDefinitions.Add(rowDef);

                Expander xpander = CreateExpander(ref comboBox, ref checkBox);
                Grid.SetRow(xpander, 0);
                grid.Children.Add(xpander);

                // Sharing resources lets SetContextMenu find the same context menu keys through
                // _tv.Resources in every tab.
                TreeView xtv = new TreeView
                {
                    Resources = tv.Resources,
                    Margin = tv.Margin
                };
                xtv.SelectedItemChanged += SigmaTypeCoding_SelectedItemChanged;
                Grid.SetRow(xtv, 1);
                grid.Children.Add(xtv);

                TabItem tabItem = new TabItem
                {
                    Header = string.Format("Library {0}", (tc.Items.Count + 1).ToString()),
                    Content = grid,
                    Tag = xtv,
                };
                tc.Items.Add(tabItem);

                InitializeOptions(libraryKey, typeCodingLib, comboBox, checkBox);

                // The root item added below goes into this library's tab, while _tv stays on
                // the displayed tree.
                target = xtv;
            }

            var allRoot = target.Items;
            // The root carries no link, so it can be expanded but never applied as a coding.
            SigmaElement element = new SigmaElement
            {
                Project = sigmaProject,
                LibraryKey = libraryKey,
                Text = sigmaProject.RootItem["Text"]
            };
            allRoot.Add(CreateTreeItem(element, true));
        }

        /// <summary>
        /// Loads a node's children on its first expansion only, recognised by the single
        /// placeholder string. The library's own link field comes from the project's extensible
        /// storage, and the window's field is used when that one is missing or unnamed. Any
        /// exception while loading is swallowed, and because the placeholder is already cleared,
        /// the node stays empty and is not reloaded.
        /// </summary>
        private void SigmaTypeCoding_TreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            var tvi = e.Source as TreeViewItem;
            if (tvi.Items.Count == 1 && tvi.Items[0] is string)
            {
                tvi.Items.Clear();
                try
                {
                    var element = tvi.Tag as SigmaElement;
                    var parent = element.Project.FindItemByPosition(element.Position);
                    if (parent != null)
                    {
                        var linkSigmaField = SigmaRevitToolsApplication.ExtensibleStorage(ref _guid, _uiDoc.Document).TypeCodingLibs[element.LibraryKey].LinkSigmaField;
                        if (linkSigmaField == null || string.IsNullOrEmpty(linkSigmaField.Name))
                        {
                            linkSigmaField = _linkSigmaField;
                        }
                        foreach (var item in element.LoadElements(element.Project, element.LibraryKey, parent, linkSigmaField))
                        {
                            tvi.Items.Add(CreateTreeItem(item, false));
                        }
                    }
                }
                catch { }
            }
        }


        /// <summary>
        /// True once any library key is registered.
        /// </summary>
        public bool SigmaTypeCoding_Initialized
        {
            get { return _tabIndex.Count > 0; }
        }

        public bool SigmaTypeCoding_HideElements
        {
            get
            {
                return cbHideElements.IsChecked.GetValueOrDefault();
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
                return cbReflectInTreeview.IsChecked.GetValueOrDefault();
            }

            set
            {
                cbReflectInTreeview.IsChecked = value;
            }
        }

        /// <summary>
        /// Tab 0 is the XAML tree, and every other tab yields the tree stored in its Tag. The
        /// library key is then replaced with the shown tab's key, so AllowUpdateCoding compares
        /// against the library on screen.
        /// </summary>
        private void SigmaTypeCoding_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (tc.SelectedIndex == 0) // default library
                {
                    _tv = tv;
                }
                else // other libraries
                {
                    var titem = tc.SelectedItem as TabItem;
                    _tv = titem.Tag as TreeView;
                }
                _selectedElementLibraryKey = SelectedIndexToLibraryKey;
                SigmaTypeCoding_SetContextMenu();
            }
            catch (Exception ex)
            {
                ShowMessageAndSendBugReport(ex);
            }
        }

        /// <summary>
        /// Ignored while _enabled is false. Otherwise the sending tree becomes the active one, and
        /// when the Revit selection is uncoded (None), selecting a node applies its coding at once.
        /// Empty and coded states leave the click as a plain selection, and apply is offered
        /// through the button or menu instead.
        /// </summary>
        private void SigmaTypeCoding_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_enabled)
            {
                _tv = sender as TreeView;
                SigmaTypeCoding_SetContextMenu();
                if (_selectedIsTypeCoded == SigmaTypeCodingSelected.None && _tv.SelectedItem is TreeViewItem)
                {
                    var item = _tv.SelectedItem as TreeViewItem;
                    SigmaTypeCoding_ApplyCoding(sender, e);
                    // after applying coding, tv looks for a new selection. The current, generally, stays selected. It highlights the missing focus, what is rather ugly
                    // the below code retains focus and makes it look a little better in an itentional, or accidently, unselect scenario
                    item.Focus();
                    item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Asks the event handler for the selection's coding state and its family, type and element
        /// names, then picks the panels. Instance scope or a selection without a type shows only
        /// pnlConfig. A missing configuration or a null type id hides everything. Otherwise the
        /// first object type whose Id matches the type id fills the quantity field and unit lists,
        /// and grdConfig is shown. Does nothing before initialization.
        /// </summary>
        public void SigmaTypeCoding_SetSelected()
        {
            if (!SigmaTypeCoding_Initialized) { return; }

            try
            {
                _selectedIsTypeCoded =
                    SigmaTypeCodingCommand.EventHandler.IsSelectedTypeCoded(_uiDoc, out _selectedElementLibraryKey, out _selectedElementTypeCode);

                ElementId elementTypeId = SigmaTypeCodingCommand.EventHandler.SelectedElementInfo(_uiDoc, out string family, out string type, out string element, out _selectedElement);
                tbSelectedFamily.Content = family;
                tbSelectedType.Content = type;
                tbSelectedElement.Content = element;
                _selectedObjectType = null;
                if (_scope == SigmaTypeCodingScope.Instance || elementTypeId == ElementId.InvalidElementId)
                {
                    // clear panel when scope if instance, or when the selected element hasn't type (is a class, profile, or so)
                    grdConfig.Visibility = Visibility.Hidden;
                    pnlConfig.Visibility = Visibility.Visible;
                    pnlExport.Visibility = Visibility.Hidden;
                }
                else if (_config == null || elementTypeId == null)
                {
                    // clear panel in a unimaginable configuration error scenario
                    grdConfig.Visibility = Visibility.Hidden;
                    pnlConfig.Visibility = Visibility.Hidden;
                    pnlExport.Visibility = Visibility.Hidden;
                }
                else // populate with the current type
                {
                    cmbQuantityField.Items.Clear();
                    cmbUnit.Items.Clear();

                    foreach (var category in _config.Categories.Values)
                    {
                        foreach (var ot in category.ObjectTypes.Values)
                        {
                            // The inner break stops at the first matching object type; the outer
                            // break below stops the category loop once one was handled.
                            if (ot.Id == elementTypeId.Value)
                            {
                                if (ot.AvailableParameters.Count == 0) // 1) not found, 2) not sweched on (a heavy and long search to editorial simple and consitent configuration)
                                {
                                    // Inserting the element is expected to fill the object type's
                                    // available parameters before they are listed below.
                                    _exportConfigurationData.InsertElement(_selectedElement, _config);
                                }
                                _selectedObjectType = ot;
                                break; // type element found, break the loop
                            }
                        }
                        if (_selectedObjectType != null)
                        {
                            var eqf = _selectedObjectType.ExportQuantityField;
                            foreach (var param in _selectedObjectType.AvailableParameters.Values)
                            {
                                // Only parameters accepted as quantity fields are listed, and
                                // units are listed only for the one matching the stored quantity
                                // field, ignoring case.
                                if (_config.QuantityFields.IsValid(param.Name))
                                {
                                    cmbQuantityField.Items.Add(param.Name);
                                    if (string.Compare(param.Name, eqf, StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        foreach (var unit in param.AvailableUnits)
                                        {
                                            cmbUnit.Items.Add(unit.ToString());
                                        }
                                    }
                                }
                            }
                            // The finally block restores write-back even if assigning a selection
                            // throws.
                            _setExportParams = false;
                            try
                            {
                                cmbQuantityField.SelectedItem = eqf;
                                btnQuantityFormula.IsEnabled = eqf == "Formula";
                                btnQuantityFormula.ToolTip = btnQuantityFormula.IsEnabled ? string.Format("{0}={1}", _selectedObjectType.ExportFormula, _selectedObjectType.ExportUnit.ToString()) : "";
                                cmbUnit.SelectedItem = _selectedObjectType.ExportUnit.ToString();
                                // When the configuration exports all categories, the box shows
                                // checked whatever the type's own flag is, and it is locked.
                                cbExport.IsChecked = _config.ExportAllCategories || _selectedObjectType.Export;
                                cbGrouping.IsChecked = _selectedObjectType.Grouping;
                                // export all categories determined by configuration
                                cbExport.IsEnabled = !_config.ExportAllCategories;
                            }
                            finally
                            {
                                _setExportParams = true;
                            }
                            break; // type element found, break the loop
                        }
                    }
                    grdConfig.Visibility = Visibility.Visible;
                    pnlConfig.Visibility = Visibility.Hidden;
                    // The export panel appears only when a matching object type was found.
                    pnlExport.Visibility = _selectedObjectType != null ? Visibility.Visible : Visibility.Hidden;
                }
                SigmaTypeCoding_SetContextMenu();
            }
            catch (Exception ex)
            {
                ShowMessageAndSendBugReport(ex);
            }
        }

        /// <summary>
        /// Each time the window is shown again, cbExport is read back from the configuration and
        /// the object type; a visible pnlExport means SetSelected found an object type.
        /// </summary>
        public void SigmaTypeCoding_UnhideWindow()
        {
            Visibility = Visibility.Visible;
            if (pnlExport.Visibility == Visibility.Visible) // select object type
            {
                cbExport.IsChecked = _config.ExportAllCategories || _selectedObjectType.Export;
                cbExport.IsEnabled = !_config.ExportAllCategories;
            }
        }

        /// <summary>
        /// Stores the chosen quantity field, enables the formula button only for "Formula", and
        /// rebuilds the unit list from the matching parameter before selecting the Default unit.
        /// Clearing cmbUnit and setting its selection can each raise CmbUnit_SelectionChanged,
        /// which writes ExportUnit back because _setExportParams is true here.
        /// </summary>
        private void CmbQuantityField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_setExportParams && _selectedObjectType != null)
            {
                string selItem = null;
                if (cmbQuantityField.SelectedItem != null)
                {
                    selItem = cmbQuantityField.SelectedItem.ToString();
                }
                _selectedObjectType.ExportQuantityField = selItem;
                btnQuantityFormula.IsEnabled = selItem == "Formula";
                btnQuantityFormula.ToolTip = btnQuantityFormula.IsEnabled ? string.Format("{0}={1}", _selectedObjectType.ExportFormula, _selectedObjectType.ExportUnit.ToString()) : "";
                cmbUnit.Items.Clear();

                foreach (var param in _selectedObjectType.AvailableParameters.Values)
                {
                    if (string.Compare(param.Name, selItem, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        foreach (var unit in param.AvailableUnits)
                        {
                            cmbUnit.Items.Add(unit.ToString());
                        }
                        break; // param found, break the loop
                    }
                }
                cmbUnit.SelectedItem = ExportConfiguration.ExportUnits.Default.ToString();
            }
        }

        /// <summary>
        /// Opens a modal formula editor owned by this window, passing the inverse of the grouping
        /// flag. Only on OK are the formula and unit stored, and the tooltip is rebuilt as
        /// "formula=unit".
        /// </summary>
        private void CmbQuantityField_FormulaButtonClick(object sender, RoutedEventArgs e)
        {
            var formulaForm = new ExportConfiguration.ExportFormulaForm(_selectedElement, _selectedObjectType, !_selectedObjectType.Grouping)
            {
                Owner = this,
                QuantityFormula = _selectedObjectType.ExportFormula,
            };
            if (formulaForm.ShowDialog().GetValueOrDefault())
            {
                _selectedObjectType.ExportFormula = formulaForm.QuantityFormula;
                _selectedObjectType.ExportUnit = formulaForm.ExportUnit;

                btnQuantityFormula.ToolTip = string.Format("{0}={1}", _selectedObjectType.ExportFormula, formulaForm.ExportUnit.ToString());
            }
        }

        private void CmbUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_setExportParams && _selectedObjectType != null)
            {
                string selItem = null;
                if (cmbUnit.SelectedItem != null)
                {
                    selItem = cmbUnit.SelectedItem.ToString();
                }
                // The selected unit string, or null when nothing is selected, is converted into
                // the stored export unit.
                _selectedObjectType.ExportUnit = ExportConfiguration.ExportConfiguration.StringToExportUnit(selItem);
            }
        }

        private void SigmaTypeCoding_SetExport(object sender, RoutedEventArgs e)
        {
            if (_setExportParams && _selectedObjectType != null)
            {
                // A null IsChecked counts as unchecked.
                _selectedObjectType.Export = cbExport.IsChecked.HasValue && cbExport.IsChecked.Value;
                // process exception, uncheck category if necessary
                if (!_selectedObjectType.Export)
                {
                    // Unchecking a type also clears its category's export flag; checking a type
                    // leaves the category flag as it is.
                    _selectedObjectType.Category.Export = false;
                }
            }
        }

        /// <summary>
        /// Stores the grouping flag. When grouping is switched on and the type has no groupings
        /// yet, it seeds one grouping on the "Type Name" parameter with the wildcard list "*", if
        /// that parameter is available. Every toggle then runs the sigma file invalidation below.
        /// </summary>
        private void SigmaTypeCoding_SetGrouping(object sender, RoutedEventArgs e)
        {
            if (_setExportParams && _selectedObjectType != null)
            {
                _selectedObjectType.Grouping = cbGrouping.IsChecked.HasValue && cbGrouping.IsChecked.Value;

                if (!_selectedObjectType.Grouping)
                {
                    _selectedObjectType.Grouping = false;
                }
                else
                { 
                    if (!_selectedObjectType.ParameterGroupings.Any())
                    {
                        var param = _selectedObjectType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                        if (param != null)
                        {
                            _selectedObjectType.ParameterGroupings.Add((param, new List<string> { "*" }));
                        }
                    }
                }
                // Invalidate sigma file name, this will preserve to overwrite user's parameterGroups setup
                if (_config.UpdateSigmaFile)
                {
                    _config.SigmaFileName = string.Empty;
                    _config.UpdateSigmaFile = false;
                }
            }
        }

        /// <summary>
        /// The update menu wins over the remove menu, so an update-allowed node shows update even
        /// when removal would also be allowed; the two buttons follow the same two flags
        /// independently.
        /// </summary>
        private void SigmaTypeCoding_SetContextMenu()
        {
            if (_tv == null)
            {
                _tv = tv;
            }
            if (AllowUpdateCoding)
            {
                _tv.ContextMenu = _tv.Resources["TypeCodeUpdateContext"] as ContextMenu;
            }
            else if (AllowRemoveCoding)
            {
                _tv.ContextMenu = _tv.Resources["TypeCodeRemoveContext"] as ContextMenu;
            }
            else
            {
                _tv.ContextMenu = null;
            }
            updateButton.IsEnabled = AllowUpdateCoding;
            removeButton.IsEnabled = AllowRemoveCoding;
        }

        /// <summary>
        /// Applies the selected linked node to the Revit selection. When an object type is known,
        /// it first checks units. The Revit unit is the export unit, or the quantity field's
        /// default display unit when that is Default, and it is passed through any translation
        /// rule. If the result differs from the node's unit, the user is prompted. Cancel aborts,
        /// Yes edits the rule and No leaves it; both Yes and No go on to apply.
        /// </summary>
        private void SigmaTypeCoding_ApplyCoding(object sender, RoutedEventArgs e)
        {
            try
            {
                var tvi = _tv.SelectedItem as TreeViewItem;
                var selected = tvi.Tag as SigmaElement;
                if (selected != null && !string.IsNullOrEmpty(selected.Link))
                {
                    var item = selected.Project.FindItemByPosition(selected.Position);
                    if (item != null)
                    {
                        if (_selectedObjectType != null)
                        {
                            // generate a message about unite mismatch and inform about possible consequence
                            var eu = string.Empty;
                            if (_selectedObjectType.ExportUnit != ExportConfiguration.ExportUnits.Default)
                            {
                                eu = _selectedObjectType.ExportUnit.ToString();
                            }
                            else
                            {
                                eu = _config.QuantityFields.DefaultDisplayUnitTypeName(_selectedObjectType.ExportQuantityField);
                            }
                            var re = string.Empty;
                            if (_config.UnitTranslations.ContainsKey(eu))
                            {
                                re = _config.UnitTranslations[eu];
                            }
                            else
                            {
                                re = eu;
                            }
                            // Example: Revit unit "A" and library unit "B" with no rule asks to
                            // add A→B. A rule A→C asks to replace it with A→B. A rule A→C with
                            // library unit "A" asks to remove it. A rule A→B already matches, so
                            // there is no prompt.
                            if (re != selected.Unit)
                            {
                                string msg;
                                if (_config.UnitTranslations.ContainsKey(eu))
                                {
                                    if (eu == selected.Unit)
                                    {
                                        msg = string.Format("An unit-translation-rule exist:\n\n{0} -> {1}\n\nHowever, the Revit and the Library units are identical!\n\nDo you want to remove this rule?",
                                            eu, re);
                                    }
                                    else
                                    {
                                        msg = string.Format("The units doesn't match:\n\n{0} -> {1}\n\nHowever, an existing unit-translation-rule exists:\n\n{0} -> {2}\n\nDo you want to replace this rule?",
                                            eu, selected.Unit, re);
                                    }
                                }
                                else
                                {
                                    msg = string.Format("The units doesn't match:\n\n{0} -> {1}\n\nDo you want to create an unit-translation-rule?",
                                        eu, selected.Unit);
                                }
                                // if selected element has different units from esposed revit element, a message is prompted
                                switch (MessageBox.Show(msg, "Unit mismatch", MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
                                {
                                    case MessageBoxResult.Cancel: return;
                                    case MessageBoxResult.Yes:
                                        if (_config.UnitTranslations.ContainsKey(eu))
                                        {
                                            if (eu == selected.Unit)
                                            {
                                                _config.UnitTranslations.Remove(eu);
                                            }
                                            else
                                            {
                                                _config.UnitTranslations[eu] = selected.Unit;
                                            }
                                        }
                                        else
                                        {
                                            _config.UnitTranslations.Add(eu, selected.Unit);
                                        }
                                        break;
                                }
                            }
                        }
                        // The Sigma item and node are handed to the event handler, and the local
                        // state is then set to Unique for this node, so AllowUpdateCoding turns
                        // false for it.
                        SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.ApplyCoding, null, item, selected, null);

                        _selectedIsTypeCoded = SigmaTypeCodingSelected.Unique;
                        _selectedElementLibraryKey = selected.LibraryKey;
                        _selectedElementTypeCode = selected.Link;
                    }
                }
                // Runs even when the node had no link or no item was found.
                SigmaTypeCoding_SetContextMenu();
            }
            catch (Exception ex)
            {
                ShowMessageAndSendBugReport(ex);
            }
        }

        /// <summary>
        /// Sends the removal, then marks the selection uncoded (None) with the shown tab's library
        /// key; from then on, a node click in SelectedItemChanged applies coding directly.
        /// </summary>
        private void SigmaTypeCoding_RemoveCoding(object sender, RoutedEventArgs e)
        {
            try
            {
                SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.RemoveCoding, null, null, null, null);

                _selectedIsTypeCoded = SigmaTypeCodingSelected.None;
                _selectedElementLibraryKey = SelectedIndexToLibraryKey;
                _selectedElementTypeCode = string.Empty;

                SigmaTypeCoding_SetContextMenu();
            }
            catch (Exception ex)
            {
                ShowMessageAndSendBugReport(ex);
            }
        }

        private void SigmaTypeCoding_SetVisibility(object sender, RoutedEventArgs e)
        {
            // Both actions are forwarded with no payload.
            SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetVisibity, null, null, null, null);
        }

        private void SigmaTypeCoding_SetTracking(object sender, RoutedEventArgs e)
        {
            SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetTracking, null, null, null, null);
        }

        /// <summary>
        /// With an item, it switches to the library's tab and walks its dotted 1-based Position
        /// from the root, expanding each node so its children load before indexing. It selects only
        /// on reaching an empty segment, such as a trailing dot. Example: "2.1." goes to the root's
        /// second child, then that child's first child, then selects it. Without an item, it
        /// selects the nearest unlinked node at or above the current selection.
        /// </summary>
        public void SigmaTypeCoding_SelectItemInTreeview(string libraryKey, global::Sigma.ISigmaItem sigmaItem)
        {
            try
            {
                _enabled = false;
                if (sigmaItem != null)
                {
                    // Changing the tab index raises SelectionChanged, which repoints _tv at that
                    // tab's tree; an unchanged index leaves _tv as it was.
                    tc.SelectedIndex = _tabIndex[libraryKey];
                    var item = (TreeViewItem)_tv.Items.GetItemAt(0);
                    item.IsExpanded = true;
                    foreach (var index in ((string)sigmaItem["Position"]).Split('.'))
                    {
                        if (index == "") { item.IsSelected = true; item.BringIntoView(); break; }
                        var id = int.Parse(index) - 1;
                        item.IsExpanded = true;
                        item = (TreeViewItem)item.Items.GetItemAt(id);
                    }
                }
                else
                {
                    // Walks up through parent items; the root's parent is the TreeView, not a
                    // TreeViewItem, so the loop ends there.
                    for (
                            var item = _tv.SelectedItem as TreeViewItem;
                            item != null && item.Tag != null;
                            item = item.Parent as TreeViewItem
                        )
                    {
                        if (string.IsNullOrEmpty((item.Tag as SigmaElement).Link))
                        {
                            item.IsSelected = true;
                            break;
                        }
                    }
                }
                SigmaTypeCoding_SetContextMenu();
            }
            finally
            {
                // Restored in finally so a failed lookup, such as an unknown key or a bad index,
                // cannot leave selection handling switched off.
                _enabled = true;
            }
        }

        public void ShowMessage(string msg)
        {
            MessageBox.Show(this, msg, "5D Type Coding");
        }

        public void ShowMessageAndSendBugReport(Exception ex)
        {
            ShowMessageAndSendBugReport("Revit", ex);
        }

        /// <summary>
        /// The origin is placed in front of the exception message, for example "Revit encountered
        /// an unexpected condition:".
        /// </summary>
        public void ShowMessageAndSendBugReport(string origin, Exception ex)
        {
            RevitUtilities.ShowMessageAndSendBugReport(this,
                "5D Type Coding",
                string.Format("{0} encountered an unexpected condition:\n\n{1}", origin, ex.Message),
                ex);
        }

        /// <summary>
        /// Fills one library's link field combo box with "Number", "Text" and, when supported, the
        /// distinct display names of the library file's custom fields, all sorted. It preselects
        /// the library's own link field name or the window's fallback, and copies the library's
        /// update-after-export flag. For a cloned check box, whose handlers CreateExpander already
        /// attached, setting it to true raises Checked and so sends SetUpdateAfterExport.
        /// </summary>
        private void InitializeOptions(string libraryKey, TypeCodingLib typeCodingLib, ComboBox cmb, CheckBox chk)
        {
            var displayNames = new List<string>()
            {
                "Number",
                "Text",
            };

            if (SigmaRevitToolsApplication.SupportedFeatures.TypeCodingWithCustomField)
            {
                // create custom fileds collections for libraries
                _customFields.Add(libraryKey, new AlviRia.Sigma.Connector.SigmaConnectorCustomFieldDefinitionCollection(SigmaRevitToolsApplication.Sigma, typeCodingLib.FileName));
                // create a list to display type coding objects
                foreach (var item in _customFields[libraryKey])
                {
                    if (!displayNames.Contains(item.DisplayName))
                    {
                        displayNames.Add(item.DisplayName);
                    }
                }
            }

            displayNames.Sort();
            cmb.ItemsSource = displayNames;
            // if library have a specifilc LinkSigmaField defined it will use, otherwise, it will use the primary LinkSigmaField defined on SigmaConnector main page
            if (typeCodingLib.LinkSigmaField != null && !string.IsNullOrEmpty(typeCodingLib.LinkSigmaField.Name))
            {
                cmb.Text = typeCodingLib.LinkSigmaField.Name;
            }
            else
            {
                cmb.Text = _linkSigmaField.Name;
            }
            // UpdateAfterExport is treated locally, but stored on TypeCodingLibs project extensible storage
            chk.IsChecked = typeCodingLib.UpdateAfterExport;
        }

        /// <summary>
        /// Rebuilds only the tree now active, whichever tab it is, with a fresh unloaded root;
        /// _tabIndex is left unchanged.
        /// </summary>
        public void SigmaTypeCoding_ReInitializeTreeView(string libraryKey, global::Sigma.ISigmaProject sigmaProject, TypeCodingLib typeCodingLib)
        {
            _tv.Items.Clear();

            var allRoot = _tv.Items;
            SigmaElement element = new SigmaElement
            {
                Project = sigmaProject,
                LibraryKey = libraryKey,
                Text = sigmaProject.RootItem["Text"]
            };
            allRoot.Add(CreateTreeItem(element, true));
        }

        /// <summary>
        /// "Number" and "Text" map to built-in link fields by name. Any other name is looked up
        /// among the custom fields of the library owning the active tree's root, and a name with no
        /// definition yields null. The result is exposed through SigmaTypeCoding_LinkSigmaField
        /// before SetSigmaLinkField is sent.
        /// </summary>
        private void CmbSigmaLinkField_DropDownClosed(object sender, EventArgs e)
        {
            var cmb = sender as ComboBox;
            string result = cmb.Text;

            if (result == "Number" || result == "Text")
            {
                _typeCoding_LinkSigmaField = new LinkSigmaField(result);
            }
            else
            {
                var element = (SigmaElement)((TreeViewItem)_tv.Items[0]).Tag;
                AlviRia.Sigma.Connector.SigmaConnectorCustomFieldDefinition definition = null;
                if (_customFields.ContainsKey(element.LibraryKey))
                {
                    definition = _customFields[element.LibraryKey].GetFromDisplayName(result);
                }
                if (definition != null)
                {
                    _typeCoding_LinkSigmaField = new LinkSigmaField(definition.Id, definition.DisplayName);
                }
                else
                {
                    _typeCoding_LinkSigmaField = null;
                }
            }

            SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetSigmaLinkField, null, null, null, null);
        }

        public LinkSigmaField SigmaTypeCoding_LinkSigmaField
        {
            get { return _typeCoding_LinkSigmaField; }
        }

        private void ChkUpdateAfterExport_ValueChanged(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            // The value is stored before the action is sent, so SigmaTypeCoding_UpdateAfterExport
            // already holds it.
            _typeCoding_UpdateAfterExport = chk.IsChecked.Value;
            SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetUpdateAfterExport, null, null, null, null);
        }

        public bool SigmaTypeCoding_UpdateAfterExport
        {
            get { return _typeCoding_UpdateAfterExport; }
        }
    }
}
