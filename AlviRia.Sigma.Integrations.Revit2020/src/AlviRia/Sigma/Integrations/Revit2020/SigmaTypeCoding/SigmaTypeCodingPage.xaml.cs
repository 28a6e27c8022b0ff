/*
 * A WPF window, owned by the Revit main window, lets the user browse one or more Sigma libraries
 * as lazily loaded trees and attach a type code to, or remove it from, the element selected in
 * Revit. The first library uses the tree and option expander declared in XAML. Each later library
 * gets a new tab, whose expander and tree are cloned from those controls at runtime. The window
 * never changes the Revit model itself: each action is passed to
 * SigmaTypeCodingCommand.EventHandler.ExecuteEvent as an action code, and the handler can read
 * back choices through the public properties. The fields for coding state and library key decide
 * which context menu and buttons are enabled. Once EnableInstanceCoding has supplied an export
 * configuration, the window also edits the export settings of the selected element's object type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;
using Sigma;
using AlviRia.Sigma.Connector;
using Grid = System.Windows.Controls.Grid;
using ComboBox = System.Windows.Controls.ComboBox;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaTypeCoding
{
    public partial class SigmaTypeCodingPage : Window
    {
        /// <summary>
        /// Tree of the active tab; tab changes and selection changes repoint it, and every tree
        /// action (menus, coding, reinitialization) works on it.
        /// </summary>
        private TreeView _tv;
        /// <summary>
        /// Passed by reference to SigmaRevitToolsApplication.ExtensibleStorage when a node is
        /// expanded, to find the library's stored link field.
        /// </summary>
        private Guid _guid;
        private UIDocument _uiDoc;
        /// <summary>
        /// Library key and type code of the current coding, as reported by IsSelectedTypeCoded or
        /// as set by the last apply or remove in this window.
        /// </summary>
        private string _selectedElementLibraryKey;
        private string _selectedElementTypeCode;
        /// <summary>
        /// Object type from _config whose Id matches the selected Revit element; null when nothing
        /// matches or no configuration is set, and every export handler checks for that.
        /// </summary>
        private ExportObjectType _selectedObjectType;
        private ExportConfiguration.ExportConfiguration _config = null;
        private ExportConfigurationData _exportConfigurationData = null;
        private Element _selectedElement;
        private LinkSigmaField _linkSigmaField;
        /// <summary>
        /// Maps library key to tab index. Its count also serves as the initialized flag, and
        /// Dictionary.Add throws if the same key is registered twice.
        /// </summary>
        private Dictionary<string, Int32> _tabIndex = new Dictionary<string, Int32>();
        private SigmaTypeCodingSelected _selectedIsTypeCoded = SigmaTypeCodingSelected.None;
        /// <summary>
        /// Cleared while SigmaTypeCoding_SelectItemInTreeview selects nodes by code, so
        /// SigmaTypeCoding_SelectedItemChanged does not apply a coding in response.
        /// </summary>
        private bool _enabled = true;
        /// <summary>
        /// Cleared while SigmaTypeCoding_SetSelected fills the export controls, so their change
        /// handlers do not write the loaded values back into the object type.
        /// </summary>
        private bool _setExportParams = true;
        private SigmaTypeCodingScope _scope;
        /// <summary>
        /// Read by the event handler after the SetSigmaLinkField and SetUpdateAfterExport actions
        /// are dispatched.
        /// </summary>
        private LinkSigmaField _typeCoding_LinkSigmaField;
        private bool _typeCoding_UpdateAfterExport;
        /// <summary>
        /// Custom field definitions for each library key; InitializeOptions fills it only when
        /// TypeCodingWithCustomField is supported.
        /// </summary>
        private Dictionary<string, SigmaConnectorCustomFieldDefinitionCollection> _customFields =
            new Dictionary<string, SigmaConnectorCustomFieldDefinitionCollection>();

        /// <summary>
        /// Receives the Revit UI document and the default link field, which is used for any library
        /// that has no link field of its own.
        /// </summary>
        public SigmaTypeCodingPage(UIDocument uiDoc, LinkSigmaField linkSigmaField)
        {
            InitializeComponent();

            System.Windows.Interop.IWin32Window revitWindow =
                new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            // Making the Revit main window the owner through its native handle keeps this WPF
            // window on top of Revit and lets CenterOwner place it.
            System.Windows.Interop.WindowInteropHelper helper =
                new System.Windows.Interop.WindowInteropHelper(this);
            helper.Owner = revitWindow.Handle;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            this._uiDoc = uiDoc;
            // Empty means no coding is known yet, so both the update and the remove actions start
            // disabled.
            this._selectedIsTypeCoded = SigmaTypeCodingSelected.Empty;
            this._linkSigmaField = linkSigmaField;
            this.DataContext = this;
            // Setting this through the property, not the field, also dispatches a SetSelected
            // request for the initial scope.
            this.SigmaTypeCoding_Scope = SigmaTypeCodingScope.ObjectType;
        }

        #region "SigmaTypeCoding: Form Events"
        private void SigmaTypeCoding_Loaded(object sender, RoutedEventArgs e)
        {
            // Menu and button state is recomputed when the window loads and again each time it is
            // activated.
            SigmaTypeCoding_SetContextMenu();
        }

        private void SigmaTypeCoding_Activated(object sender, EventArgs e)
        {
            SigmaTypeCoding_SetContextMenu();
        }

        private void SigmaTypeCoding_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading the window also calls Stop on the shared event handler.
            SigmaTypeCodingCommand.EventHandler.Stop();
        }
        #endregion

        /// <summary>
        /// Scope switching is allowed only when the configuration has a non-empty
        /// ElementCostReferenceParameter. The stored configuration and data are used by
        /// SigmaTypeCoding_SetSelected and the export handlers; until this is called, _config is
        /// null and the export panels stay hidden.
        /// </summary>
        public void EnableInstanceCoding(ExportConfiguration.ExportConfiguration config, ExportConfigurationData exportConfigurationData)
        {
            this.gridScope.IsEnabled =
                config.ElementCostReferenceParameter != null &&
                !string.IsNullOrEmpty(config.ElementCostReferenceParameter.Value);
            this._config = config;
            this._exportConfigurationData = exportConfigurationData;
        }

        public SigmaTypeCodingScope SigmaTypeCoding_Scope
        {
            get { return _scope; }
            // Besides storing the scope, the setter asks the handler to rerun SetSelected, so the
            // panels are rebuilt for the new scope (Instance scope shows only pnlConfig).
            set
            {
                _scope = value;
                SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetSelected);
            }
        }

        /// <summary>
        /// True only when the selection already carries a coding, a tree node is selected and that
        /// node has a Link. With a Unique coding, it is also false when the node is exactly that
        /// code: coded with key "A" and code "123", the node A/123 gives false and the node A/124
        /// gives true. Any other coded state gives true for any linked node.
        /// </summary>
        private bool AllowUpdateCoding
        {
            get
            {
                if ((_selectedIsTypeCoded == SigmaTypeCodingSelected.Empty ||
                     _selectedIsTypeCoded == SigmaTypeCodingSelected.None) ||
                    _tv.SelectedItem == null)
                {
                    return false;
                }
                else
                {
                    TreeViewItem treeViewItem = _tv.SelectedItem as TreeViewItem;
                    SigmaElement element = treeViewItem.Tag as SigmaElement;

                    if (string.IsNullOrEmpty(element.Link))
                    {
                        return false;
                    }
                    if (_selectedIsTypeCoded == SigmaTypeCodingSelected.Unique &&
                        element.LibraryKey == _selectedElementLibraryKey &&
                        element.Link == _selectedElementTypeCode)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Removal depends only on the selection having a coding, not on which tree node is
        /// selected.
        /// </summary>
        private bool AllowRemoveCoding
        {
            get
            {
                return (_selectedIsTypeCoded != SigmaTypeCodingSelected.Empty) &&
                    (_selectedIsTypeCoded != SigmaTypeCodingSelected.None);
            }
        }

        /// <summary>
        /// Reverse lookup of _tabIndex from the selected tab index; if no entry matches,
        /// RevitUtilities.DefaultLibraryKey is returned.
        /// </summary>
        private string SelectedIndexToLibraryKey
        {
            get
            {
                foreach (KeyValuePair<string, int> pair in _tabIndex)
                {
                    if (pair.Value == tc.SelectedIndex)
                    {
                        return pair.Key;
                    }
                }
                return RevitUtilities.DefaultLibraryKey;
            }
        }

        /// <summary>
        /// Builds a node whose Tag is the element. A node without a Link shows only its text. A
        /// linked node shows the link, then the text, then the unit and a unit cost with two
        /// decimals: for link "01.02", text "Wall", unit "m2" and cost 12.5 the header is "01.02
        /// Wall [m2] [12.50]". If the link equals the text (ignoring case), the link is left out. A
        /// cost of zero is omitted.
        /// </summary>
        private TreeViewItem CreateTreeItem(SigmaElement element, bool root)
        {
            TreeViewItem item = new TreeViewItem();
            // Only root nodes subscribe, because TreeViewItem.Expanded bubbles: expanding a child
            // reaches this root handler, with the child as e.Source.
            if (root)
            {
                item.Expanded +=
                    new RoutedEventHandler(SigmaTypeCoding_TreeViewItemExpanded);
            }
            if (string.IsNullOrEmpty(element.Link))
            {
                item.Header = element.Text;
            }
            else
            {
                StringBuilder suffix = new StringBuilder(element.Text);
                if (!string.IsNullOrEmpty(element.Unit))
                {
                    suffix.AppendFormat(" [{0}]", element.Unit);
                }
                if (Math.Abs(element.UnitCost) > double.Epsilon)
                {
                    suffix.AppendFormat(" [{0}]", element.UnitCost.ToString("F2"));
                }
                string prefix = element.Link;
                if (string.IsNullOrEmpty(prefix) ||
                    prefix.Equals(element.Text, StringComparison.InvariantCultureIgnoreCase))
                {
                    item.Header = suffix;
                }
                else
                {
                    item.Header = string.Format("{0} {1}", prefix, suffix);
                }
            }
            item.Tag = element;
            // This placeholder string gives every node an expand arrow;
            // SigmaTypeCoding_TreeViewItemExpanded replaces it with the real children on first
            // expansion.
            item.Items.Add("Loading...");
            return item;
        }

        /// <summary>
        /// Clones the XAML expander "ex" and its grid "gr" for another library tab: header,
        /// alignment, margin and the row and column sizes are copied. The new combo box and check
        /// box are returned through the ref parameters, get the link-field and update-after-export
        /// handlers, and are left empty for InitializeOptions to fill.
        /// </summary>
        private Expander CreateExpander(ref ComboBox cmb, ref CheckBox chk)
        {
            Expander expRes = new Expander();
            expRes.Header = this.ex.Header;
            expRes.VerticalAlignment = this.ex.VerticalAlignment;
            expRes.Margin = this.ex.Margin;

            Grid grRes = new Grid();
            for (int i = 0; i < this.gr.ColumnDefinitions.Count; i++)
            {
                ColumnDefinition newColumnDefinition = new ColumnDefinition();
                newColumnDefinition.Width = this.gr.ColumnDefinitions[i].Width;
                grRes.ColumnDefinitions.Add(newColumnDefinition);
            }
            for (int i = 0; i < this.gr.RowDefinitions.Count; i++)
            {
                RowDefinition newRowDefinition = new RowDefinition();
                newRowDefinition.Height = this.gr.RowDefinitions[i].Height;
                grRes.RowDefinitions.Add(newRowDefinition);
            }

            // Each Label starts a new row in column 1; a following ComboBox or CheckBox goes in
            // column 2 of that row. Row starts at -1 so the first label lands in row 0. Children
            // of any other type are not copied.
            int row = -1;
            int column = 0;
            foreach (UIElement control in gr.Children)
            {
                UIElement newControl = null;

                if (control is Label)
                {
                    Label lbl = (Label)control;
                    newControl = new Label { Content = lbl.Content, Height = lbl.Height, VerticalAlignment = lbl.VerticalAlignment };
                    row++;
                    column = 1;
                }
                else if (control is ComboBox)
                {
                    ComboBox newCmb = (ComboBox)control;
                    cmb = new ComboBox { VerticalAlignment = newCmb.VerticalAlignment };
                    cmb.DropDownClosed += new EventHandler(cmbSigmaLinkField_DropDownClosed);
                    newControl = cmb;
                    column = 2;
                }
                else if (control is CheckBox)
                {
                    CheckBox newChk = (CheckBox)control;
                    chk = new CheckBox { VerticalAlignment = newChk.VerticalAlignment };
                    chk.Checked += new RoutedEventHandler(chkUpdateAfterExport_ValueChanged);
                    chk.Unchecked += new RoutedEventHandler(chkUpdateAfterExport_ValueChanged);
                    newControl = chk;
                    column = 2;
                }


                if (newControl != null)
                {
                    Grid.SetColumn(newControl, column);
                    Grid.SetRow(newControl, row);
                    grRes.Children.Add(newControl);
                }
            }
            expRes.Content = grRes;

            return expRes;
        }

        /// <summary>
        /// The first call (no tabs registered) uses the XAML tree and registers the key at index 0.
        /// Each later call registers the key under the current tab count and builds a tab. For
        /// example, with one tab present, the second library gets index 1 and the header "Library
        /// 2". Both paths end with _tv pointing at the library's tree, and a single root node for
        /// the project is added there.
        /// </summary>
        public void SigmaTypeCoding_InitializeTreeView(
            Guid guid, string libraryKey,
            ISigmaProject sigmaProject,
            TypeCodingLib typeCodingLib)
        {
            if (!SigmaTypeCoding_Initialized)
            {
                // Registering the key here makes SigmaTypeCoding_Initialized true before the tree
                // is filled.
                this._tabIndex.Add(libraryKey, 0);
                this._tv = this.tv;
                this._tv.Items.Clear();
                this._guid = guid;

                InitializeOptions(libraryKey, typeCodingLib, cmbSigmaLinkField, chkUpdateAfterExport);
                this.ex.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this._tabIndex.Add(libraryKey, this.tc.Items.Count);

                ComboBox cmb = null;
                CheckBox chk = null;
                Grid grdTab = new Grid();

                RowDefinition definition = new RowDefinition();
                definition.Height = GridLength.Auto;
                grdTab.RowDefinitions.Add(definition);
                definition = new RowDefinition();
                grdTab.RowDefinitions.Add(definition);

                Expander ex = CreateExpander(ref cmb, ref chk);
                Grid.SetRow(ex, 0);
                grdTab.Children.Add(ex);

                TreeView tv = new TreeView();
                // The shared resources let SigmaTypeCoding_SetContextMenu find the
                // TypeCodeUpdateContext and TypeCodeRemoveContext menus on this tree as well.
                tv.Resources = this.tv.Resources;
                tv.Margin = this.tv.Margin;
                tv.SelectedItemChanged +=
                    new RoutedPropertyChangedEventHandler<object>(
                        this.SigmaTypeCoding_SelectedItemChanged);
                Grid.SetRow(tv, 1);
                grdTab.Children.Add(tv);

                TabItem itemTab = new TabItem();
                itemTab.Header = string.Format("Library {0}", tc.Items.Count + 1).ToString();
                itemTab.Content = grdTab;
                // SigmaTypeCoding_SelectionChanged reads the tree back from the tab's Tag.
                itemTab.Tag = tv;
                this.tc.Items.Add(itemTab);
                InitializeOptions(libraryKey, typeCodingLib, cmb, chk);

                this._tv = tv;
            }

            ItemCollection items = this._tv.Items;
            SigmaElement element = new SigmaElement();
            element.Project = sigmaProject;
            element.LibraryKey = libraryKey;
            element.Text = sigmaProject.RootItem["Text"];
            items.Add(CreateTreeItem(element, true));
        }

        /// <summary>
        /// Loads a node's children from its Sigma project the first time it expands. Because the
        /// placeholder is removed first, later expansions skip loading. If loading fails, the node
        /// stays empty.
        /// </summary>
        private void SigmaTypeCoding_TreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            // The Source is the node that expanded, which for nested nodes differs from the root
            // node that owns the subscription.
            TreeViewItem parentItem = e.Source as TreeViewItem;
            if (parentItem.Items.Count == 1 && parentItem.Items[0] is string)
            {
                parentItem.Items.Clear();
                try
                {
                    SigmaElement parentElement = parentItem.Tag as SigmaElement;
                    ISigmaItem sigmaItem = parentElement.Project.FindItemByPosition(parentElement.Position);
                    if (sigmaItem != null)
                    {
                        // The library's own stored link field takes precedence; the window's
                        // default link field is used when the stored one is null or has no name.
                        LinkSigmaField linkSigmaField = SigmaRevitToolsApplication.ExtensibleStorage(
                            ref this._guid, _uiDoc.Document).TypeCodingLibs[parentElement.LibraryKey].LinkSigmaField;
                        if (linkSigmaField == null || string.IsNullOrEmpty(linkSigmaField.Name))
                        {
                            linkSigmaField = this._linkSigmaField;
                        }

                        List<SigmaElement> childs = parentElement.LoadElements(
                            parentElement.Project, parentElement.LibraryKey, sigmaItem, linkSigmaField);
                        foreach (SigmaElement child in childs)
                        {
                            parentItem.Items.Add(CreateTreeItem(child, false));
                        }
                    }
                }
                catch
                {
                    // ** nop **
                }
            }
        }

        /// <summary>
        /// True once at least one library has been registered in _tabIndex by
        /// SigmaTypeCoding_InitializeTreeView.
        /// </summary>
        public bool SigmaTypeCoding_Initialized
        {
            get { return this._tabIndex.Count > 0; }
        }

        public bool SigmaTypeCoding_HideElements
        {
            get { return (this.cbHideElements.IsChecked == true); }
            set { this.cbHideElements.IsChecked = value; }
        }

        public bool SigmaTypeCoding_ReflectInTreeview
        {
            get { return (this.cbReflectInTreeview.IsChecked == true); }
            set { this.cbReflectInTreeview.IsChecked = value; }
        }

        /// <summary>
        /// Points _tv at the tree of the newly selected tab: tab 0 is the XAML tree and the others
        /// come from the TabItem Tag. The library key also follows the visible tab.
        /// </summary>
        private void SigmaTypeCoding_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (tc.SelectedIndex == 0)
                {
                    this._tv = this.tv;
                }
                else
                {
                    TabItem tabItem = tc.SelectedItem as TabItem;
                    this._tv = tabItem.Tag as TreeView;
                }

                this._selectedElementLibraryKey = SelectedIndexToLibraryKey;
                SigmaTypeCoding_SetContextMenu();
            }
            catch (Exception ex)
            {
                ShowMessageAndSendBugReport(ex);
            }
        }

        /// <summary>
        /// Skipped while _enabled is false. When the selected Revit element has no coding (state
        /// None), picking a linked node applies its code right away, then focus and selection
        /// return to that node. In every other state, coding needs the update button or the context
        /// menu.
        /// </summary>
        private void SigmaTypeCoding_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this._enabled)
            {
                this._tv = sender as TreeView;
                SigmaTypeCoding_SetContextMenu();
                if (this._selectedIsTypeCoded == SigmaTypeCodingSelected.None)
                {
                    TreeViewItem treeViewItem = this._tv.SelectedItem as TreeViewItem;
                    if (treeViewItem != null)
                    {
                        SigmaTypeCoding_ApplyCoding(sender, e);
                        treeViewItem.Focus();
                        treeViewItem.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing before the first library is initialized. It asks the handler for the
        /// selection's coding state and element info and fills the labels. It then picks one of
        /// three layouts: Instance scope or an invalid id shows only pnlConfig; a missing
        /// configuration or null id hides all three panels; otherwise the export grid is shown, and
        /// the export panel only if an object type matches.
        /// </summary>
        public void SigmaTypeCoding_SetSelected()
        {
            if (!SigmaTypeCoding_Initialized)
            {
                return;
            }

            try
            {
                this._selectedIsTypeCoded = SigmaTypeCodingCommand.EventHandler.IsSelectedTypeCoded(
                    this._uiDoc, out this._selectedElementLibraryKey, out this._selectedElementTypeCode);
                string sFamily, sType, sElement;
                ElementId eId = SigmaTypeCodingCommand.EventHandler.SelectedElementInfo(
                    this._uiDoc, out sFamily, out sType, out sElement, out this._selectedElement);
                this.tbSelectedFamily.Content = sFamily;
                this.tbSelectedType.Content = sType;
                this.tbSelectedElement.Content = sElement;
                this._selectedObjectType = null;
                if (this._scope == SigmaTypeCodingScope.Instance ||
                    eId == ElementId.InvalidElementId)
                {
                    this.grdConfig.Visibility = Visibility.Hidden;
                    this.pnlConfig.Visibility = Visibility.Visible;
                    this.pnlExport.Visibility = Visibility.Hidden;
                }
                else if (this._config == null || eId == null)
                {
                    this.grdConfig.Visibility = Visibility.Hidden;
                    this.pnlConfig.Visibility = Visibility.Hidden;
                    this.pnlExport.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.cmbQuantityField.Items.Clear();
                    this.cmbUnit.Items.Clear();

                    // The first object type (across all categories) whose Id equals the element id
                    // wins. An object type with no parameters yet first has the element inserted
                    // through _exportConfigurationData.
                    foreach (ExportCategory category in this._config.Categories.Values)
                    {
                        foreach (ExportObjectType objectType in category.ObjectTypes.Values)
                        {
                            if (objectType.Id == eId.IntegerValue)
                            {
                                if (objectType.AvailableParameters.Count == 0)
                                {
                                    this._exportConfigurationData.InsertElement(this._selectedElement, this._config);
                                }
                                this._selectedObjectType = objectType;
                                break;
                            }
                        }
                        if (this._selectedObjectType != null)
                        {
                            string selQuantityField = this._selectedObjectType.ExportQuantityField;
                            // Only parameters accepted by QuantityFields.IsValid are offered.
                            // Units are listed only for the parameter matching the stored quantity
                            // field, compared without case.
                            foreach (ExportParameter parameter in this._selectedObjectType.AvailableParameters.Values)
                            {
                                if (this._config.QuantityFields.IsValid(parameter.Name))
                                {
                                    this.cmbQuantityField.Items.Add(parameter.Name);
                                    if (string.Compare(parameter.Name, selQuantityField,
                                                       StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        foreach (ExportUnits unit in parameter.AvailableUnits)
                                        {
                                            this.cmbUnit.Items.Add(unit.ToString());
                                        }
                                    }
                                }
                            }
                            this._setExportParams = false;
                            try
                            {
                                this.cmbQuantityField.SelectedItem = selQuantityField;
                                // The quantity field "Formula" enables the formula button, whose
                                // tooltip shows the formula and unit as "formula=unit".
                                this.btnQuantityFormula.IsEnabled = (selQuantityField == "Formula");
                                this.btnQuantityFormula.ToolTip = this.btnQuantityFormula.IsEnabled?
                                   this._selectedObjectType.ExportFormula + "=" + this._selectedObjectType.ExportUnit.ToString():"";
                                this.cmbUnit.SelectedItem = this._selectedObjectType.ExportUnit.ToString();
                                // ExportAllCategories forces the box to checked and locks it,
                                // whatever the object type's own Export flag is.
                                this.cbExport.IsChecked = this._config.ExportAllCategories || this._selectedObjectType.Export;
                                this.cbItemize.IsChecked = this._selectedObjectType.Itemize;
                                this.cbExport.IsEnabled = !this._config.ExportAllCategories;
                            }
                            finally
                            {
                                // Restored in finally, so an exception while filling the controls
                                // does not leave the export handlers disabled.
                                this._setExportParams = true;
                            }
                            break;
                        }
                    }
                    this.grdConfig.Visibility = Visibility.Visible;
                    this.pnlConfig.Visibility = Visibility.Hidden;
                    this.pnlExport.Visibility = this._selectedObjectType !=null? Visibility.Visible:Visibility.Hidden;
                }
                SigmaTypeCoding_SetContextMenu();
            }
            catch (Exception ex)
            {
                ShowMessageAndSendBugReport(ex);
            }
        }

        /// <summary>
        /// Shows the window again and, if the export panel is visible, re-reads the export checkbox
        /// with the same rule as SigmaTypeCoding_SetSelected.
        /// </summary>
        public void SigmaTypeCoding_UnhideWindow()
        {
            this.Visibility = Visibility.Visible;
            if (this.pnlExport.Visibility == Visibility.Visible)
            {
                this.cbExport.IsChecked = this._config.ExportAllCategories || this._selectedObjectType.Export;
                this.cbExport.IsEnabled = !this._config.ExportAllCategories;
            }
        }

        /// <summary>
        /// Stores the chosen quantity field, or null if none is selected, in the object type. It
        /// updates the formula button and rebuilds the unit list for that field, then selects the
        /// Default unit; the unit change reaches cmbUnit_SelectionChanged, which writes the unit
        /// back.
        /// </summary>
        private void cmbQuantityField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._setExportParams && this._selectedObjectType != null)
            {
                string newQuantityField = null;
                if (this.cmbQuantityField.SelectedItem != null)
                {
                    newQuantityField = this.cmbQuantityField.SelectedItem.ToString();
                }

                this._selectedObjectType.ExportQuantityField = newQuantityField;
                this.btnQuantityFormula.IsEnabled = (newQuantityField == "Formula");
                this.btnQuantityFormula.ToolTip = this.btnQuantityFormula.IsEnabled
                    ? this._selectedObjectType.ExportFormula + "=" + this._selectedObjectType.ExportUnit.ToString() : "";
                this.cmbUnit.Items.Clear();
                foreach (ExportParameter parameter in this._selectedObjectType.AvailableParameters.Values)
                {
                    if (string.Compare(parameter.Name, newQuantityField,
                                       StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        foreach (ExportUnits unit in parameter.AvailableUnits)
                        {
                            this.cmbUnit.Items.Add(unit.ToString());
                        }
                        break;
                    }
                }
                this.cmbUnit.SelectedItem = ExportUnits.Default.ToString();
            }
        }

        private void cmbQuantityField_FormulaButtonClick(object sender, RoutedEventArgs e)
        {
            // Opens a modal formula editor for the selected element and object type; only an OK
            // result stores the new formula and unit.
            ExportFormulaForm form = new ExportFormulaForm(this._selectedElement, this._selectedObjectType, this._selectedObjectType.Itemize);
            form.Owner = this;
            form.QuantityFormula = this._selectedObjectType.ExportFormula;
            bool? result = form.ShowDialog();
            if (result == true)
            {
                this._selectedObjectType.ExportFormula = form.QuantityFormula;
                this._selectedObjectType.ExportUnit = form.ExportUnit;
                this.btnQuantityFormula.ToolTip = this._selectedObjectType.ExportFormula + "=" + form.ExportUnit.ToString();
            }
        }

        /// <summary>
        /// The unit text is converted with ExportConfiguration.StringToExportUnit; an empty
        /// selection passes null.
        /// </summary>
        private void cmbUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._setExportParams && this._selectedObjectType != null)
            {
                string newUnit = null;
                if (this.cmbUnit.SelectedItem != null)
                {
                    newUnit = this.cmbUnit.SelectedItem.ToString();
                }
                this._selectedObjectType.ExportUnit = ExportConfiguration.ExportConfiguration.StringToExportUnit(newUnit);
            }
        }

        /// <summary>
        /// Unchecking export also clears the category's Export flag, while checking it leaves the
        /// category unchanged.
        /// </summary>
        private void SigmaTypeCoding_SetExport(object sender, RoutedEventArgs e)
        {
            if (this._setExportParams && this._selectedObjectType != null)
            {
                this._selectedObjectType.Export = this.cbExport.IsChecked.HasValue && this.cbExport.IsChecked.Value;
                if (!this._selectedObjectType.Export)
                {
                    this._selectedObjectType.Category.Export = false;
                }
            }
        }

        /// <summary>
        /// Acts only on a real change. Turning itemize off also clears it on the category. Any
        /// change, if the configuration was set to update a Sigma file, clears the file name and
        /// turns that updating off.
        /// </summary>
        private void SigmaTypeCoding_SetItemize(object sender, RoutedEventArgs e)
        {
            if (this._setExportParams && this._selectedObjectType != null)
            {
                bool itemize = this.cbItemize.IsChecked.HasValue && this.cbItemize.IsChecked.Value;
                if (this._selectedObjectType.Itemize != itemize)
                {
                    this._selectedObjectType.Itemize = itemize;
                    if (!this._selectedObjectType.Itemize)
                    {
                        this._selectedObjectType.Category.Itemize = false;
                    }
                    if (this._config.UpdateSigmaFile)
                    {
                        this._config.SigmaFileName = string.Empty;
                        this._config.UpdateSigmaFile = false;
                    }
                }
            }
        }

        /// <summary>
        /// The update menu takes precedence over the remove menu, and the buttons follow the same
        /// two checks. Before any library is set up, the XAML tree is used.
        /// </summary>
        private void SigmaTypeCoding_SetContextMenu()
        {
            if (this._tv == null){
                this._tv = this.tv;
            }
            if (AllowUpdateCoding)
            {
                this._tv.ContextMenu = this._tv.Resources["TypeCodeUpdateContext"] as ContextMenu;
            }
            else if (AllowRemoveCoding)
            {
                this._tv.ContextMenu = this._tv.Resources["TypeCodeRemoveContext"] as ContextMenu;
            }
            else
            {
                this._tv.ContextMenu = null;
            }
            this.updateButton.IsEnabled = AllowUpdateCoding;
            this.removeButton.IsEnabled = AllowRemoveCoding;
        }

        /// <summary>
        /// Resolves the selected node to its Sigma item and, when the element's export object type
        /// is known, first checks units. The Revit unit is the explicit ExportUnit, or else the
        /// default display unit of the quantity field. It is mapped through UnitTranslations, and a
        /// mismatch with the library unit opens a Yes/No/Cancel question. The coding is then
        /// dispatched and recorded as Unique with the node's key and link.
        /// </summary>
        private void SigmaTypeCoding_ApplyCoding(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem treeViewItem = this._tv.SelectedItem as TreeViewItem;
                SigmaElement element = treeViewItem.Tag as SigmaElement;
                if (element != null)
                {
                    ISigmaItem sigmaItem = element.Project.FindItemByPosition(element.Position);
                    if (sigmaItem != null)
                    {
                        if (this._selectedObjectType != null)
                        {
                            string sRevitUnit;
                            string sLibraryUnit = string.Empty;

                            if (this._selectedObjectType.ExportUnit != ExportUnits.Default)
                            {
                                sRevitUnit = this._selectedObjectType.ExportUnit.ToString();
                            }
                            else
                            {
                                sRevitUnit = this._config.QuantityFields.DefaultDisplayUnitTypeName(
                                    this._selectedObjectType.ExportQuantityField);
                            }

                            // Without a translation rule the Revit unit is compared as is; for
                            // example, a Revit "m2" against a library "m²" is a mismatch.
                            if (this._config.UnitTranslations.ContainsKey(sRevitUnit))
                            {
                                sLibraryUnit = this._config.UnitTranslations[sRevitUnit];
                            }
                            else
                            {
                                sLibraryUnit = sRevitUnit;
                            }

                            if (sLibraryUnit != element.Unit)
                            {
                                string msg;
                                // Three cases. A rule exists but the Revit unit already equals the
                                // library unit: offer to remove the rule. A rule exists to another
                                // unit: offer to replace it. No rule: offer to create one from the
                                // Revit unit to the library unit.
                                if (this._config.UnitTranslations.ContainsKey(sRevitUnit))
                                {
                                    if (sRevitUnit == element.Unit)
                                    {
                                        msg = string.Format("An unit-translation-rule exist:\n\n{0} -> {1}\n\n"+
                                                            "However, the Revit and the Library units are identical!"+
                                                            "\n\nDo you want to remove this rule?",
                                                            sRevitUnit, sLibraryUnit);
                                    }
                                    else
                                    {
                                        msg = string.Format("The units doesn't match:\n\n{0} -> {1}\n\n"+
                                                            "However, an existing unit-translation-rule exists:\n\n"+
                                                            "{0} -> {2}"+
                                                            "\n\nDo you want to replace this rule?",
                                            sRevitUnit, element.Unit, sLibraryUnit);
                                    }
                                }
                                else
                                {
                                    msg = string.Format("The units doesn't match:\n\n{0} -> {1}"+
                                                        "\n\nDo you want to create an unit-translation-rule?",
                                        sRevitUnit, element.Unit);
                                }
                                MessageBoxResult res = MessageBox.Show(msg,
                                    "Unit mismatch", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                                switch (res)
                                {
                                    // No applies the coding without touching the rules; Cancel
                                    // leaves the method before any coding is dispatched.
                                    case MessageBoxResult.No:
                                        // ** nop **
                                        break;
                                    case MessageBoxResult.Cancel:
                                        return;
                                    case MessageBoxResult.Yes:
                                        if (this._config.UnitTranslations.ContainsKey(sRevitUnit))
                                        {
                                            if (sRevitUnit == element.Unit)
                                            {
                                                this._config.UnitTranslations.Remove(sRevitUnit);
                                            }
                                            else
                                            {
                                                this._config.UnitTranslations[sRevitUnit] = element.Unit;
                                            }

                                        }
                                        else
                                        {
                                            this._config.UnitTranslations.Add(sRevitUnit, element.Unit);
                                        }
                                        break;
                                }
                            }
                        }
                        SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.ApplyCoding, null, sigmaItem, element);
                        // Recording the applied code makes AllowUpdateCoding false for this same
                        // node until another node or element is chosen.
                        this._selectedIsTypeCoded = SigmaTypeCodingSelected.Unique;
                        this._selectedElementLibraryKey = element.LibraryKey;
                        this._selectedElementTypeCode = element.Link;
                    }
                }
                SigmaTypeCoding_SetContextMenu();
            }
            catch (Exception ex)
            {
                ShowMessageAndSendBugReport(ex);
            }
        }

        /// <summary>
        /// Dispatches the removal, then resets the state to None with the visible tab's library key
        /// and an empty code. In the None state, the next node picked in the tree is applied at
        /// once by SigmaTypeCoding_SelectedItemChanged.
        /// </summary>
        private void SigmaTypeCoding_RemoveCoding(object sender, RoutedEventArgs e)
        {
            try
            {
                SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.RemoveCoding);
                this._selectedIsTypeCoded = SigmaTypeCodingSelected.None;
                this._selectedElementLibraryKey = SelectedIndexToLibraryKey;
                this._selectedElementTypeCode = string.Empty;
                SigmaTypeCoding_SetContextMenu();
            }
            catch (Exception ex)
            {
                ShowMessageAndSendBugReport(ex);
            }
        }

        private void SigmaTypeCoding_SetVisibility(object sender, RoutedEventArgs e)
        {
            // Both toggles only forward their action; the handler reads the current state itself.
            SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetVisibity);
        }

        private void SigmaTypeCoding_SetTracking(object sender, RoutedEventArgs e)
        {
            SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetTracking);
        }

        /// <summary>
        /// Selects in the tree the node for the given Sigma item, or, with a null item, the nearest
        /// ancestor group of the selected node. _enabled is cleared for the duration so these
        /// selections do not apply codings, and finally restores it even if parsing or casting
        /// throws.
        /// </summary>
        public void SigmaTypeCoding_SelectItemInTreeview(string libraryKey, ISigmaItem sigmaItem)
        {
            try
            {
                this._enabled = false;
                if (sigmaItem != null)
                {
                    // The tab is chosen from the library key; a key not in _tabIndex makes the
                    // indexer throw.
                    this.tc.SelectedIndex = this._tabIndex[libraryKey];
                    ItemCollection items = this._tv.Items;
                    TreeViewItem treeViewItem = (TreeViewItem)items.GetItemAt(0);
                    treeViewItem.IsExpanded = true;
                    // The Position is split on '.', each part a 1-based child index, and expanding
                    // each node on the way triggers the lazy load of its children. The node is
                    // selected only when an empty part is reached. For "2.3." the walk goes to the
                    // root's 2nd child, then that node's 3rd child, and selects it on the trailing
                    // empty part.
                    string[] arr = sigmaItem["Position"].Split('.');
                    foreach (string s in arr)
                    {
                        if (s == "")
                        {
                            treeViewItem.IsSelected = true;
                            treeViewItem.BringIntoView();
                            break;
                        }
                        int index = int.Parse(s) - 1;
                        treeViewItem.IsExpanded = true;
                        items = treeViewItem.Items;
                        treeViewItem = (TreeViewItem)items.GetItemAt(index);
                    }
                }
                else
                {
                    // Walks up from the selected node to the first node without a Link and selects
                    // it.
                    TreeViewItem treeViewItem = (TreeViewItem)this._tv.SelectedItem;
                     while(treeViewItem != null && treeViewItem.Tag != null)
                    {
                        SigmaElement element = treeViewItem.Tag as SigmaElement;
                        if (string.IsNullOrEmpty(element.Link))
                        {
                            treeViewItem.IsSelected = true;
                            break;
                        }
                        treeViewItem = (TreeViewItem)treeViewItem.Parent;
                    }
                }
                SigmaTypeCoding_SetContextMenu();
            }
            finally
            {
                this._enabled = true;
            }
        }
        public void ShowMessage(string msg)
        {
            // The message box is owned by this window and shows the title "5D Type Coding".
            MessageBox.Show(this, msg, "5D Type Coding");
        }

        public void ShowMessageAndSendBugReport(Exception ex)
        {
            // Uses "Revit" as the origin shown in the message.
            ShowMessageAndSendBugReport("Revit", ex);
        }

        public void ShowMessageAndSendBugReport(string origin, Exception ex)
        {
            // The shown text is "<origin> encountered an unexpected condition:" followed by the
            // exception message; the exception is also handed to
            // RevitUtilities.ShowMessageAndSendBugReport.
            RevitUtilities.ShowMessageAndSendBugReport(
                this, "5D Type Coding",
                string.Format("{0} encountered an unexpected condition:\n\n{1}", origin, ex.Message), ex);
        }

        /// <summary>
        /// Fills a library's link-field combo with Number and Text. When custom fields are
        /// supported, it adds the display names of the library's custom fields, skipping names
        /// already present, and sorts the list. For custom fields "Code" and "Text" the list is
        /// Code, Number, Text. The preset text is the library's stored link field, or the window
        /// default. _customFields.Add throws if the same library key is set up twice.
        /// </summary>
        private void InitializeOptions(string libraryKey, TypeCodingLib typeCodingLib, ComboBox cmb, CheckBox chk)
        {
            List<string> allowedLinkFields = new List<string> { "Number", "Text" };
            if (SigmaRevitToolsApplication.SupportedFeatures.TypeCodingWithCustomField)
            {
                this._customFields.Add(libraryKey,
                    new SigmaConnectorCustomFieldDefinitionCollection(SigmaRevitToolsApplication.Sigma, typeCodingLib.FileName));
                SigmaConnectorCustomFieldDefinitionCollection customFields = this._customFields[libraryKey];
                foreach (SigmaConnectorCustomFieldDefinition f in customFields)
                {
                    if (!allowedLinkFields.Contains(f.DisplayName))
                    {
                        allowedLinkFields.Add(f.DisplayName);
                    }
                }
            }
            allowedLinkFields.Sort();
            cmb.ItemsSource = allowedLinkFields;
            if (typeCodingLib.LinkSigmaField != null && !string.IsNullOrEmpty(typeCodingLib.LinkSigmaField.Name))
            {
                cmb.Text = typeCodingLib.LinkSigmaField.Name;
            }
            else
            {
                cmb.Text = this._linkSigmaField.Name;
            }

            // The checkbox starts from the library's stored UpdateAfterExport value.
            chk.IsChecked = typeCodingLib.UpdateAfterExport;
        }


        /// <summary>
        /// Rebuilds only the active tree (_tv) with a fresh root; tabs, _tabIndex and the options
        /// are left as they are.
        /// </summary>
        public void SigmaTypeCoding_ReInitializeTreeView(string libraryKey, ISigmaProject sigmaProject, TypeCodingLib typeCodingLib)
        {
            this._tv.Items.Clear();
            ItemCollection items = this._tv.Items;
            SigmaElement element = new SigmaElement();
            element.Project = sigmaProject;
            element.LibraryKey = libraryKey;
            element.Text = sigmaProject.RootItem["Text"];
            items.Add(CreateTreeItem(element, true));
        }
        #region "File SigmaLinkField"
        /// <summary>
        /// Number and Text become built-in link fields. Any other name is looked up among the
        /// custom fields of the library whose root is in the active tree, and an unknown name gives
        /// null. The result is then left in SigmaTypeCoding_LinkSigmaField for the
        /// SetSigmaLinkField action.
        /// </summary>
        private void cmbSigmaLinkField_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            string typeCode = cmb.Text;
            if (typeCode == "Number" || typeCode == "Text")
            {
                this._typeCoding_LinkSigmaField = new LinkSigmaField(typeCode);
            }
            else
            {
                TreeViewItem tvi = (TreeViewItem)this._tv.Items[0];
                SigmaElement element = (SigmaElement)tvi.Tag;
                SigmaConnectorCustomFieldDefinition cft = null;
                if (this._customFields.ContainsKey(element.LibraryKey))
                {
                    cft = this._customFields[element.LibraryKey].GetFromDisplayName(typeCode);
                }
                if (cft != null)
                {
                    this._typeCoding_LinkSigmaField = new LinkSigmaField(cft.Id, cft.DisplayName);
                }
                else
                {
                    this._typeCoding_LinkSigmaField = null;
                }
            }
            SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetSigmaLinkField);
        }

        public LinkSigmaField SigmaTypeCoding_LinkSigmaField
        {
            get { return this._typeCoding_LinkSigmaField; }
        }
        #endregion

        #region "UpdateAfterExport"
        private void chkUpdateAfterExport_ValueChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            // The box is two-state, so Value is read directly; the handler picks the value up
            // through SigmaTypeCoding_UpdateAfterExport.
            this._typeCoding_UpdateAfterExport = chk.IsChecked.Value;
            SigmaTypeCodingCommand.EventHandler.ExecuteEvent(SigmaTypeCodingAction.SetUpdateAfterExport);
        }

        public bool SigmaTypeCoding_UpdateAfterExport
        {
            get { return this._typeCoding_UpdateAfterExport; }
        }
        #endregion

    }
}
