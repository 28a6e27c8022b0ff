/*
 * Shows an export configuration as a tree grid and lets the user choose what to export and how
 * object types group. Categories sit at the top level, object types under them, and materials and
 * adjacent elements under each type, with each row's Tag holding its model object. Click handlers
 * and Tools menu items change the check boxes, and UpdateConfigurationFromForm later copies the
 * Export ticks back through those Tags. Some grouping actions write to the object types at once
 * instead of waiting for that call. GetAllGridRows supplies the depth-first row list that apply,
 * validation, filtering and the bulk menus all walk, and OK closes the dialog only when some row
 * is ticked for export.
 */
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.Grouping;
using ExpandableGridView;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Dialog to configure the categories to export
    /// </summary>
    public class WizardCategoryConfigurationForm : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Container handed to the Tools context menu when it is built, so Dispose releases that
        /// menu through it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Tree grid holding every row; each row is a TreeGridNode whose Tag is an ExportCategory,
        /// ExportObjectType, ExportMaterial or ExportAdjacentElement.
        /// </summary>
        private ExpandableGridView.TreeGridView treeGridView1;
        /// <summary>
        /// First column, so its index is 0; PopulateFormFromConfig and the Space key handler use
        /// Cells[0] and index 0, while Search uses treeColumn.Index for the same cells.
        /// </summary>
        private ExpandableGridView.TreeGridColumn treeColumn;
        /// <summary>
        /// Check box column on every row; the apply and validation loops read its cells' Value as
        /// bool.
        /// </summary>
        private System.Windows.Forms.DataGridViewCheckBoxColumn exportColumn;
        /// <summary>
        /// Declared as a text column; PopulateFormFromConfig replaces the cell on every row with a
        /// bool check box cell.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn groupingActiveColumn;
        /// <summary>
        /// Holds button cells only on object types that have grouping parameters.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn groupingBtnColumn;
        /// <summary>
        /// Read-only text such as [A;B]; handlers paint it White when grouping is on and
        /// SystemColors.Control when it is off.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn groupedByColumn;
        /// <summary>
        /// The designer gives this button no DialogResult, so the dialog closes only when
        /// BtnOK_Click sets one.
        /// </summary>
        private System.Windows.Forms.Button btnOK;
        /// <summary>
        /// The designer sets DialogResult.Cancel on this button, so it closes the dialog without
        /// running VerifyFormData.
        /// </summary>
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Label lblGroupByHelp;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel pnlLine;
        /// <summary>
        /// Its text is handed to Search as a regular expression when Enter is pressed or the filter
        /// button is clicked.
        /// </summary>
        private System.Windows.Forms.TextBox txtFilter;
        private System.Windows.Forms.Button btnFilter;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnTools;
        /// <summary>
        /// Dropped down under btnTools by BtnTools_Click; it holds the expand, collapse, select and
        /// group submenus.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenuTools;
        private System.Windows.Forms.ToolStripMenuItem menuSelectAll;
        private System.Windows.Forms.ToolStripMenuItem menuDeselectAll;
        private System.Windows.Forms.ToolStripMenuItem menuSelectAllObjectTypes;
        private System.Windows.Forms.ToolStripMenuItem menuSelectAllObjectTypesAndMaterials;
        private System.Windows.Forms.ToolStripMenuItem menuCollapseAll;
        private System.Windows.Forms.ToolStripMenuItem menuExpandAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Despite the name, this item sits under Collapse All, as does
        /// objectTypesAndMaterialsToolStripMenuItem.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem objectTypesToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem objectTypesAndMaterialsToolStripMenuItem;
        /// <summary>
        /// This item and objectTypesMaterialsToolStripMenuItem sit under Expand All.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem objectTypesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem objectTypesMaterialsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem categoryObjectTypesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem categoryObjectTypesAndMaterialsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Shown as Group all; its one submenu item, menuItemizeAllObjectTypes, runs
        /// MenuGroupAllOnObjectTypeName_Click.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem menuItemizeAll;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeAllObjectTypes;
        /// <summary>
        /// Shown as Group none and wired to MenuGroupNone_Click.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem menuItemizeNone;

        #endregion


        /// <summary>
        /// Both arguments must be non-null. The grid is filled from config once here. Changes reach
        /// config through UpdateConfigurationFromForm, except grouping changes that some handlers
        /// write straight to the object types.
        /// </summary>
        public WizardCategoryConfigurationForm(
            ExportConfiguration.ExportConfiguration config,
            IExportConfigurationData exportConfigurationData)
        {
            // This has to run first, because PopulateFormFromConfig reads the Index of the
            // designer-created columns.
            InitializeComponent();
            if (config == null) { throw new ArgumentNullException(nameof(config)); }
            if (exportConfigurationData == null) { throw new ArgumentNullException(nameof(exportConfigurationData)); }
            PopulateFormFromConfig(config);
        }


        private void PopulateFormFromConfig(ExportConfiguration.ExportConfiguration config)
        {
            // A null config leaves the grid as the designer built it.
            if (config == null) { return; }
            // Clearing first lets a repeated call rebuild the tree instead of appending to it.
            treeGridView1.Rows.Clear();
            // Each category is inserted at index 0, so walking them in descending name order
            // leaves them ascending in the grid. With B then A, B goes in first and A is then put
            // above it. Types, materials and adjacent elements are appended instead, so they
            // appear in the order their loops sort them.
            foreach (var c in config.Categories.Values.OrderByDescending(cat => cat.Name))
            {
                int rowi = 0;
                TreeGridNode catnode = new TreeGridNode();
                treeGridView1.Nodes.Insert(rowi, catnode);
                rowi++;
                // Labels carry a Category:, Type:, Material: or Adjacent: prefix, and Search
                // matches against the full label.
                catnode.Cells[0].Value = string.Format("Category: {0}", c.Name);
                // The Export column is a check box column, so this cell is already a check box
                // cell holding the bool.
                catnode.Cells[exportColumn.Index].Value = c.Export;
                // A category shows Group ticked only when every object type groups. All is true on
                // an empty set, so a category without types shows ticked.
                catnode.Cells[groupingActiveColumn.Index] = new System.Windows.Forms.DataGridViewCheckBoxCell { ValueType = typeof(bool), Value = c.ObjectTypes.All(t => t.Value.Grouping) };
                // UpdateConfigurationFromForm, FindCategoryNode and the click handlers decide what
                // a row is from this Tag.
                catnode.Tag = c;
                // Gray marks category rows and sets them apart from the type, material and
                // adjacent rows beneath them.
                catnode.DefaultCellStyle.BackColor = Color.LightGray;
                foreach (var ot in c.ObjectTypes.Values.OrderBy(o => o.Name))
                {
                    // Computed once per type and used only to build the Grouped by text.
                    bool parameterGroupings = ot.ParameterGroupings.Any();
                    TreeGridNode node = new TreeGridNode();
                    // The category was inserted into the grid before this, so catnode.DataGridView
                    // is set when the Expand checks below run.
                    catnode.Nodes.Add(node);
                    node.Cells[0].Value = string.Format("Type: {0}", ot.Name);
                    node.Cells[exportColumn.Index].Value = ot.Export;
                    // Category and type rows get a Group check box; material and adjacent rows
                    // keep the column's text cell.
                    node.Cells[groupingActiveColumn.Index] = new System.Windows.Forms.DataGridViewCheckBoxCell { ValueType = typeof(bool), Value = ot.Grouping };
                    // Only types with grouping parameters get the ... button. Other rows keep a
                    // text cell, so CellContentClick never opens the grouping dialog for them.
                    if (ot.AvailableGroupingParameters.Any())
                    {
                        node.Cells[groupingBtnColumn.Index].ValueType = typeof(System.Windows.Forms.DataGridViewButtonCell);
                        node.Cells[groupingBtnColumn.Index] = new System.Windows.Forms.DataGridViewButtonCell { Value = "..." };
                        // Parameters named A and B show as [A;B], and a type with no groupings
                        // shows an empty cell.
                        node.Cells[groupedByColumn.Index].Value = parameterGroupings ? "[" + String.Join(";", ot.ParameterGroupings.Select(pair => pair.Parameter.Definition.Name)) + "]" : "";
                        // The grey matches what the grouping handlers paint when grouping is off,
                        // so a populated row looks the same as one the user has just unticked.
                        if (!ot.Grouping) { node.Cells[groupedByColumn.Index].Style!.BackColor = SystemColors.Control; }
                    }
                    node.Tag = ot;
                    // Expand is only called on nodes attached to the grid. A category opens when
                    // any of its types exports, and a type opens when any of its materials or
                    // adjacent elements exports.
                    if (ot.Export && catnode.DataGridView != null) { catnode.Expand(); }
                    // Materials are appended in descending name order, so with Steel and Concrete,
                    // Steel is listed above Concrete.
                    foreach (var oat in ot.Materials.Values.OrderByDescending(o => o.Name))
                    {
                        TreeGridNode node2 = new TreeGridNode();
                        node.Nodes.Add(node2);
                        // Material rows get no Group check box and no button, so both grouping
                        // branches of CellContentClick pass them by.
                        node2.Cells[0].Value = string.Format("Material: {0}", oat.Name);
                        node2.Cells[exportColumn.Index].Value = oat.Export;
                        node2.Tag = oat;
                        // The parent type is opened when any of its materials exports; the
                        // category may already be open from the type loop above.
                        if (oat.Export && node.DataGridView != null) { node.Expand(); }
                    }
                    foreach (var oat in ot.AdjacentElements.Values.OrderByDescending(o => o.Name))
                    {
                        TreeGridNode node2 = new TreeGridNode();
                        node2.Cells[0].Value = string.Format("Adjacent: {0}", oat.Name);
                        node2.Cells[exportColumn.Index].Value = oat.Export;
                        node2.Tag = oat;
                        node.Nodes.Add(node2);
                        if (oat.Export && node.DataGridView != null) { node.Expand(); }
                    }
                }
            }
        }


        /// <summary>
        /// Other keys and other columns are left to the grid's default handling.
        /// </summary>
        private void TreeGridView1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Space in the tree column opens or closes the current row.
            if (e.KeyCode == Keys.Space && treeGridView1.CurrentCell.ColumnIndex == 0)
            {
                // The row index is matched against nodes by a tree search instead of being used to
                // read a row directly.
                ExpandCollapseGridNode(treeGridView1.CurrentRow.RowIndex);
            }
        }


        private void TreeGridView1_CellContentClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // Clicks on the column header arrive with RowIndex -1 and are ignored.
            if (e.RowIndex < 0) { return; }
            // Every row added here is a TreeGridNode, so the cast fails only for a row of some
            // other type.
            TreeGridNode? selectedRow = treeGridView1.Rows[e.RowIndex] as TreeGridNode;
            if (selectedRow != null)
            {
                if (e.ColumnIndex == exportColumn.Index)
                {
                    // The grid only edits programmatically, so a click does not flip the box
                    // itself. The new value is the inverse of the current one, with null counting
                    // as unticked. Ticking a category ticks its object types, and ticking a type
                    // leaves its materials alone. Unticking either one unticks those children.
                    if (selectedRow.Cells[exportColumn.Index] is System.Windows.Forms.DataGridViewCheckBoxCell checkCell) { ToggleNodesExportSelection(selectedRow, (checkCell.Value as bool?) != true, false); return; }
                }
                else if (e.ColumnIndex == groupingActiveColumn.Index)
                {
                    if (selectedRow.Cells[groupingActiveColumn.Index] is System.Windows.Forms.DataGridViewCheckBoxCell groupCheckCell)
                    {
                        // With recurse set, a type row also clears its category's tick when it is
                        // unticked, and a category row pushes the new value to all its type rows.
                        ToggleNodesGroupSelection(selectedRow, (groupCheckCell.Value as bool?) != true, true);
                        return;
                    }
                }
                else if (e.ColumnIndex == groupingBtnColumn.Index)
                {
                    // Only type rows that have available grouping parameters hold a button cell,
                    // so other rows never reach the dialog.
                    if (selectedRow.Cells[groupingBtnColumn.Index] is System.Windows.Forms.DataGridViewButtonCell button)
                    {
                        if (selectedRow.Tag is ExportObjectType exportObjectType)
                        {
                            // The using block disposes the grouping dialog once it returns.
                            // ShowDialog is compared with true, so both false and null skip the
                            // refresh.
                            using (GroupingConfiguration groupingConfiguration = new GroupingConfiguration(exportObjectType))
                            {
                                // After the dialog is accepted, the row is refreshed from the
                                // object type. An empty grouping list shows as [].
                                if (groupingConfiguration.ShowDialog() == true)
                                {
                                    if (selectedRow.Cells[groupingActiveColumn.Index] is System.Windows.Forms.DataGridViewCheckBoxCell chk) { chk.Value = exportObjectType.Grouping; }
                                    if (selectedRow.Cells[groupedByColumn.Index] is System.Windows.Forms.DataGridViewTextBoxCell cell)
                                    {
                                        cell.Value = "[" + String.Join(";", exportObjectType.ParameterGroupings.Select(pair => pair.Parameter.Definition.Name)) + "]";
                                        // The cell turns White here whether or not Grouping is now
                                        // on.
                                        cell.Style!.BackColor = Color.White;
                                    }
                                }
                                // Close runs whatever the dialog returned, before the using block
                                // disposes it.
                                groupingConfiguration.Close();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Starts the search at the category level; by default the found node toggles between open
        /// and closed.
        /// </summary>
        private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly = false)
        {
            return ExpandCollapseGridNode(treeGridView1.Nodes, rowIndex, expandOnly);
        }


        /// <summary>
        /// This is a depth-first search through all nodes for the one at rowIndex. It returns true
        /// once found so the outer loops stop. With expandOnly the node is expanded even if already
        /// open; otherwise it toggles.
        /// </summary>
        private bool ExpandCollapseGridNode(TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                // Nodes are matched on their current RowIndex, so the index passed in must come
                // from the grid's present row layout.
                if (node.RowIndex == rowIndex)
                {
                    if (expandOnly || node.IsExpanded == false) { node.Expand(); }
                    else { node.Collapse(); }
                    return true;
                }
                // Descends into the node's children before moving on to the next sibling.
                if (ExpandCollapseGridNode(node.Nodes, rowIndex, expandOnly)) { return true; }
            }
            // False tells the caller that no node in this subtree has that row index.
            return false;
        }


        /// <summary>
        /// The model objects updated are the ones tagged when the grid was filled; _config itself
        /// only has its flags changed. The form never calls this itself, so the owner has to call
        /// it after the dialog returns.
        /// </summary>
        internal void UpdateConfigurationFromForm(ExportConfiguration.ExportConfiguration _config)
        {
            // Every apply turns off export of all categories, so the per-row Export flags below
            // decide what is exported.
            _config.ExportAllCategories = false;
            // GetAllGridRows walks the node tree, so rows that are collapsed or hidden by the
            // filter are applied too.
            foreach (var node in GetAllGridRows())
            {
                object? tag = node.Tag;
                // These casts rely on every category, type, material and adjacent row holding a
                // bool in its Export cell, as PopulateFormFromConfig sets it. A null would throw.
                if (tag is ExportCategory exportCategory) { exportCategory.Export = (bool)node.Cells[exportColumn.Index].Value; }
                else if (tag is ExportObjectType exportObjectType)
                {
                    exportObjectType.Export = (bool)node.Cells[exportColumn.Index].Value;
                    // Only type rows reach this cast, and each of them holds the bool check box
                    // cell created in PopulateFormFromConfig.
                    bool grouping = (bool)node.Cells[groupingActiveColumn.Index].Value;
                    // Grouping is only written back, and the Sigma file settings reset, when the
                    // cell differs from the model's value.
                    if (exportObjectType.Grouping != grouping)
                    {
                        exportObjectType.Grouping = grouping;
                        // Type changes that ToggleNodesGroupSelection or MenuGroupNone_Click
                        // already wrote to the model match here, so they do not trigger this
                        // reset. Once the reset has run, UpdateSigmaFile is false and later
                        // differing types skip it.
                        if (_config.UpdateSigmaFile) { _config.SigmaFileName = string.Empty; _config.UpdateSigmaFile = false; }//Without this the grouping wouldn't happen in Sigma as the nodes are written before this configuration is set
                    }
                }
                else if (tag is ExportMaterial exportMaterial) { exportMaterial.Export = (bool)node.Cells[exportColumn.Index].Value; }
                else if (tag is ExportAdjacentElement exportAdjacentElement) { exportAdjacentElement.Export = (bool)node.Cells[exportColumn.Index].Value; }
            }
        }


        private void TreeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e)
        {
        }


        /// <summary>
        /// Fires whenever the current cell changes, with e.RowIndex pointing at a real row.
        /// </summary>
        private void TreeGridView1_CellEnter(object? sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow selectedRow = treeGridView1.Rows[e.RowIndex];
            // Cells that are not DataGridViewTextButtonCell are left alone.
            var button = selectedRow.Cells[e.ColumnIndex] as DataGridViewTextButtonCell;
            if (button != null)
            {
                // The text button is shown only on object type and material rows.
                button.ShowButton = selectedRow.Tag is ExportObjectType || selectedRow.Tag is ExportMaterial;
            }
        }


        private void BtnOK_Click(object? sender, EventArgs e)
        {
            // DialogResult is set only when at least one row is ticked. Leaving it at None keeps
            // the modal dialog open.
            if (VerifyFormData()) { DialogResult = DialogResult.OK; }
        }


        /// <summary>
        /// Any ticked row counts, whether category, type, material or adjacent element. Rows with
        /// no value are skipped.
        /// </summary>
        private bool VerifyFormData()
        {
            // Stays false when every row is unticked or has a null Export value.
            bool exportChecked = false;
            foreach (var row in GetAllGridRows())
            {
                if (row.Cells[exportColumn.Index].Value != null)
                {
                    if ((bool)row.Cells[exportColumn.Index].Value)
                    {
                        exportChecked = true;
                        // The first ticked row found ends the scan.
                        break;
                    }
                }
            }
            if (!exportChecked)
            {
                // The user sees this message, and BtnOK_Click then leaves DialogResult unset, so
                // the dialog stays open.
                MessageBox.Show("Please select at least one category to export.", "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return exportChecked;
        }


        private void BtnFilter_Click(object? sender, EventArgs e)
        {
            // The filter button and Enter in txtFilter both run the same search.
            Search(txtFilter.Text);
        }


        /// <summary>
        /// Expands from the root down to the given node, with the node itself last.
        /// </summary>
        private void ExpandNodeRecursivelyFromTop(TreeGridNode? node)
        {
            if (node == null) { return; }
            // Recursing before Expand opens the category first, then the type, then the node
            // itself.
            ExpandNodeRecursivelyFromTop(node.Parent);
            node.Expand();
        }


        private void Search(string searchFor)
        {
            // The filter text is used as a regular expression without escaping, so a pattern such
            // as ( makes the constructor throw ArgumentException. An empty pattern matches every
            // row and shows everything again.
            Regex regex;
            // A pattern that fails to compile leaves every row's visibility as it was.
            try { regex = new Regex(searchFor, RegexOptions.IgnoreCase | RegexOptions.Compiled); }
            catch (ArgumentException) { return; }

            // With the filter Steel, the rows Category: Walls and Type: Basic are hidden first.
            // The row Material: Steel then matches, and the ancestor walk makes the material, type
            // and category visible again and expands them.
            foreach (var row in GetAllGridRows())
            {
                // The matched text carries the prefix written by PopulateFormFromConfig, so a
                // filter of ^Type matches only object type rows and Material matches every
                // material row.
                string text = row.Cells[treeColumn.Index].Value == null ? "" : (string)row.Cells[treeColumn.Index].Value;
                // GetAllGridRows lists parents before their children. A parent hidden here for not
                // matching is shown again by the ancestor walk below when any later descendant
                // matches.
                if (!regex.IsMatch(text)) { row.Visible = false; }//hide this row is it isn't a match
                else
                {
                    //show this row, and all it's parents
                    for (var tmpRow = row; tmpRow != null; tmpRow = tmpRow.Parent)
                    {
                        // Visibility is set from the matching row up to its category, and the loop
                        // stops when Parent is null.
                        tmpRow.Visible = true;
                        // With an empty filter rows are only made visible, not expanded, so
                        // clearing the filter keeps the current expansion.
                        if (!String.IsNullOrEmpty(searchFor))
                        {
                            // This is called for every ancestor in turn, so the upper nodes are
                            // expanded more than once.
                            ExpandNodeRecursivelyFromTop(tmpRow);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The list is in pre-order: a category, then its first type, that type's materials and
        /// adjacent elements, then the next type, and so on.
        /// </summary>
        private List<TreeGridNode> GetAllGridRows()
        {
            List<TreeGridNode> rowsToSearch = new List<TreeGridNode>();
            // Starts from the grid's top-level nodes, that is, the categories.
            GetAllGridRowsRecursively(rowsToSearch, treeGridView1.Nodes);
            return rowsToSearch;
        }


        private void GetAllGridRowsRecursively(List<TreeGridNode> rows, TreeGridNodeCollection nodes)
        {
            foreach (TreeGridNode node in nodes)
            {
                // A node is added before its children, which lets Search rely on parents coming
                // first.
                rows.Add(node);
                GetAllGridRowsRecursively(rows, node.Nodes);
            }
        }


        private void TreeGridView1_NodeExpanding(object sender, ExpandingEventArgs e)
        {
            // Whenever a node expands, all its direct children are made visible, including rows a
            // filter hid.
            foreach (TreeGridNode childNode in e.Node.Nodes)
            {
                childNode.Visible = true;
            }
        }


        private void TxtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                Search(txtFilter.Text);
                // The Enter key is marked handled once the search has run.
                e.Handled = true;
            }
        }


        /// <summary>
        /// Sets Export on every type row without touching categories, materials or adjacent
        /// elements, and never clears a tick.
        /// </summary>
        private void MenuSelectAllObjectTypes_Click(object sender, EventArgs e)
        {
            foreach (var node in GetAllGridRows())
            {
                if (node.Tag is ExportObjectType)
                {
                    if (node.Cells[exportColumn.Index] is System.Windows.Forms.DataGridViewCheckBoxCell checkCell)
                    {
                        // A collapsed category is opened so the newly ticked type is shown.
                        if (node.Parent != null && node.Parent.DataGridView != null && !node.Parent.IsExpanded) { node.Parent.Expand(); }
                        // Only the cell changes; the model's Export is set later by
                        // UpdateConfigurationFromForm.
                        checkCell.Value = true;
                    }
                }
            }
        }


        private void BtnTools_Click(object? sender, EventArgs e)
        {
            // Opens the tools menu just below the button.
            contextMenuTools.Show(btnTools, 0, btnTools.Height);
        }


        /// <summary>
        /// Categories and adjacent element rows are left as they are.
        /// </summary>
        private void MenuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
        {
            foreach (var node in GetAllGridRows())
            {
                var tag = node.Tag;
                if (tag is ExportObjectType || tag is ExportMaterial)
                {
                    if (node.Cells[exportColumn.Index] is System.Windows.Forms.DataGridViewCheckBoxCell checkCell)
                    {
                        // For a material row the parent is its type, so every type that has
                        // materials gets opened.
                        if (node.Parent != null && node.Parent.DataGridView != null && !node.Parent.IsExpanded) { node.Parent.Expand(); }
                        checkCell.Value = true;
                    }
                }
            }
        }


        /// <summary>
        /// With the cursor on a material row, FindCategoryNode climbs to its category, which is
        /// ticked together with its types; materials are not changed because recurse is false.
        /// </summary>
        private void CategoryObjectTypesToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            var catNode = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(catNode, true, false);
        }


        /// <summary>
        /// With recurse, the category's tick is set first, then each type's in its own recursive
        /// call, then each material's in the call made for its type.
        /// </summary>
        private void CategoryObjectTypesAndMaterialsToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            var catNode = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(catNode, true, true);
        }


        /// <summary>
        /// Sets the node's own Export cell, then goes through its type and material children
        /// according to checkValue and recurse. A material row has no such children, so only its
        /// own cell changes.
        /// </summary>
        private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            if (node.Cells[exportColumn.Index] is System.Windows.Forms.DataGridViewCheckBoxCell checkCell) { checkCell.Value = checkValue; }
            foreach (TreeGridNode childNode in node.Nodes)
            {
                var tag = childNode.Tag;
                // Adjacent element rows fail this test, so they are neither changed nor recursed
                // into.
                if (tag is ExportObjectType || tag is ExportMaterial)
                {
                    if (childNode.Cells[exportColumn.Index] is System.Windows.Forms.DataGridViewCheckBoxCell chkCell)
                    {
                        if (childNode.Parent != null && childNode.Parent.DataGridView != null && !childNode.Parent.IsExpanded) { childNode.Parent.Expand(); }
                        // Without recurse, only object types are set when ticking, while unticking
                        // clears both types and materials. With recurse, the child is left to the
                        // recursive call, which sets its own cell at the top. Adjacent element
                        // rows are never changed here.
                        if ((!recurse && tag is ExportObjectType) || !checkValue) { chkCell.Value = checkValue; }
                    }
                    // When unticking with recurse, the child's cell is set once above and again at
                    // the top of this call, with the same value.
                    if (recurse) { ToggleNodesExportSelection(childNode, checkValue, recurse); }
                }
            }
        }


        /// <summary>
        /// Called from a Group click with recurse set, and with recurse cleared when a type updates
        /// its category's tick.
        /// </summary>
        private void ToggleNodesGroupSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            object? tag = node.Tag;
            // Material and adjacent element rows have no grouping and are ignored.
            if (tag is ExportMaterial || tag is ExportAdjacentElement) { return; }
            // Category and type rows hold a check box cell here, so checkCell is only null on rows
            // this method has already returned from.
            var checkCell = node.Cells[groupingActiveColumn.Index] as System.Windows.Forms.DataGridViewCheckBoxCell;
            if (checkCell != null) { checkCell.Value = checkValue; }
            // The object type's Grouping is written to the model at once, not when the form is
            // applied. The check box cell always exists on type rows because
            // PopulateFormFromConfig creates it.
            if (node.Tag is ExportObjectType exportObjectType)
            {
                exportObjectType.Grouping = (bool)checkCell!.Value;
                var groupedByCell = node.Cells[groupedByColumn.Index] as System.Windows.Forms.DataGridViewTextBoxCell;
                if ((bool)checkCell.Value)
                {
                    if (exportObjectType.ParameterGroupings.Any())
                    {
                        groupedByCell!.Value = "[" + String.Join(";", exportObjectType.ParameterGroupings.Select(pair => pair.Parameter.Definition.Name)) + "]";
                    }
                    else
                    {
                        //Default to grouping by Type Name
                        var groupBy = exportObjectType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                        // If no available parameter is named Type Name, nothing is added and the
                        // Grouped by text stays as it was, though the cell still turns white.
                        if (groupBy != null)
                        {
                            // Adds the Type Name parameter with a one-item value list of "*" to
                            // the type's groupings in the model, whether or not the dialog is
                            // later cancelled.
                            exportObjectType.ParameterGroupings.Add((groupBy, new List<string> { "*" }));
                            groupedByCell!.Value = "[" + groupBy.Definition.Name + "]";
                        }
                    }
                    groupedByCell!.Style!.BackColor = Color.White;
                }
                else
                {
                    // Unticking clears only the shown text; ParameterGroupings is kept, so ticking
                    // again shows the same list.
                    groupedByCell!.Value = "";
                    groupedByCell!.Style!.BackColor = SystemColors.Control;
                }
            }
            // The call made for a parent stops here, so changing the category's tick does not
            // cascade back down to its types.
            if (!recurse) { return; }
            if (tag is ExportObjectType)
            {
                // A category's Group tick means all of its types group, so unticking one type
                // unticks the category too. Ticking a type never reticks the category, even when
                // no sibling is left ungrouped.
                if (!checkValue) { ToggleNodesGroupSelection(node.Parent!, checkValue, false); }
                return;
            }
            else
            {
                // For a category, the tick is pushed to every object type child. Unlike the
                // single-type branch above, the children's Grouping property is left for
                // UpdateConfigurationFromForm to copy from the cells. A default Type Name grouping
                // is still added to the model here.
                foreach (TreeGridNode childNode in node.Nodes)
                {
                    object? childTag = childNode.Tag;
                    if (childTag is ExportObjectType childExportObjectType)
                    {
                        var childCheckCell = childNode.Cells[groupingActiveColumn.Index] as System.Windows.Forms.DataGridViewCheckBoxCell;
                        if (childCheckCell != null)
                        {
                            // Opens the category so the type rows whose ticks change can be seen.
                            if (childNode.Parent != null && childNode.Parent.DataGridView != null && !childNode.Parent.IsExpanded) { childNode.Parent.Expand(); }
                            childCheckCell.Value = checkValue;
                            var groupedByCell = childNode.Cells[groupedByColumn.Index] as System.Windows.Forms.DataGridViewTextBoxCell;
                            if ((bool)childCheckCell.Value)
                            {
                                if (childExportObjectType.ParameterGroupings.Any())
                                {
                                    groupedByCell!.Value = "[" + String.Join(";", childExportObjectType.ParameterGroupings.Select(pair => pair.Parameter.Definition.Name)) + "]";
                                }
                                else
                                {
                                    //Default to grouping by Type Name
                                    var groupBy = childExportObjectType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                                    if (groupBy != null)
                                    {
                                        childExportObjectType.ParameterGroupings.Add((groupBy, new List<string> { "*" }));
                                        groupedByCell!.Value = "[" + groupBy.Definition.Name + "]";
                                    }
                                }
                                // Turns White even when no Type Name parameter was found and the
                                // text stayed empty.
                                groupedByCell!.Style!.BackColor = Color.White;
                            }
                            else
                            {
                                groupedByCell!.Value = "";
                                groupedByCell!.Style!.BackColor = SystemColors.Control;
                            }
                        }
                    }
                }
            }
        }


        private TreeGridNode FindCategoryNode(TreeGridNode node)
        {
            object? tag = node.Tag;
            // The node must be a category row or lie under one. The climb stops at the first
            // category ancestor, and a row without one would reach a null parent.
            while (tag is not ExportCategory) { node = node.Parent!; tag = node.Tag; }
            // The node returned holds an ExportCategory Tag.
            return node;
        }


        /// <summary>
        /// Clears Export on every row, categories and adjacent elements included; OK then refuses
        /// to close until something is ticked again.
        /// </summary>
        private void MenuDeselectAll_Click(object sender, EventArgs e)
        {
            foreach (var node in GetAllGridRows())
            {
                // The Group ticks and the model are left unchanged.
                if (node.Cells[exportColumn.Index] is System.Windows.Forms.DataGridViewCheckBoxCell checkCell) { checkCell.Value = false; }
            }
        }


        /// <summary>
        /// Ticks Group on every object type row and fills Grouped by, defaulting to Type Name where
        /// the type has no groupings. The types' Grouping properties and the category ticks are not
        /// changed here; Grouping is copied from the cells when the form is applied.
        /// </summary>
        private void MenuGroupAllOnObjectTypeName_Click(object? sender, EventArgs e)
        {
            foreach (var node in GetAllGridRows())
            {
                object? tag = node.Tag;
                if (tag is ExportObjectType)
                {
                    var objectTypeGroupingCheckCell = node.Cells[groupingActiveColumn.Index] as System.Windows.Forms.DataGridViewCheckBoxCell;
                    if (objectTypeGroupingCheckCell != null)
                    {
                        objectTypeGroupingCheckCell.Value = true;
                        var groupingCell = node.Cells[groupedByColumn.Index] as System.Windows.Forms.DataGridViewTextBoxCell;
                        // The tag was just checked to be an ExportObjectType, so this cast
                        // succeeds.
                        var exportObjectType = tag as ExportObjectType;
                        if (exportObjectType.ParameterGroupings.Any())
                        {
                            groupingCell!.Value = "[" + String.Join(";", exportObjectType.ParameterGroupings.Select(pair => pair.Parameter.Definition.Name)) + "]";
                        }
                        else
                        {
                            //Default to grouping by Type Name
                            var groupBy = exportObjectType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                            if (groupBy != null)
                            {
                                exportObjectType.ParameterGroupings.Add((groupBy, new List<string> { "*" }));
                                // The default is added to the model at once, though Grouping
                                // itself is only set later from the cell.
                                groupingCell!.Value = "[" + groupBy.Definition.Name + "]";
                            }
                        }
                        groupingCell!.Style!.BackColor = System.Drawing.Color.White;
                    }
                }
            }
        }


        /// <summary>
        /// Clears Group on every object type row, sets its model Grouping to false at once and
        /// greys Grouped by. The Grouped by text and the category ticks are left as they are.
        /// </summary>
        private void MenuGroupNone_Click(object sender, EventArgs e)
        {
            foreach (var node in GetAllGridRows())
            {
                object? tag = node.Tag;
                if (tag is ExportObjectType)
                {
                    var objectTypeGroupingCheckCell = node.Cells[groupingActiveColumn.Index] as System.Windows.Forms.DataGridViewCheckBoxCell;
                    if (objectTypeGroupingCheckCell != null)
                    {
                        objectTypeGroupingCheckCell.Value = false;
                        var exportObjectType = tag as ExportObjectType;
                        if (exportObjectType != null)
                        {
                            // The cell was set to false just above, so Grouping is written false.
                            exportObjectType.Grouping = (bool)objectTypeGroupingCheckCell.Value;
                            var objectTypeGroupingCell = node.Cells[groupedByColumn.Index] as System.Windows.Forms.DataGridViewTextBoxCell;
                            objectTypeGroupingCell!.Style!.BackColor = SystemColors.Control;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Expand All &gt; Object Types opens only the categories.
        /// </summary>
        private void ObjectTypesToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, false);
        }


        /// <summary>
        /// Expand All &gt; Object Types and Materials opens every level.
        /// </summary>
        private void ObjectTypesMaterialsToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, true);
        }


        /// <summary>
        /// Collapse All &gt; Object Types closes only the categories.
        /// </summary>
        private void ObjectTypesToolStripMenuItem1_Click(object? sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, false);
        }


        /// <summary>
        /// Collapse All &gt; Object Types and Materials closes every level, children first.
        /// </summary>
        private void ObjectTypesAndMaterialsToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, true);
        }


        /// <summary>
        /// Without recursive, only the top-level category rows collapse. Children are collapsed
        /// before their parent.
        /// </summary>
        private void Collapse(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                // Children are closed first, so reopening a category later shows its types already
                // collapsed.
                if (recursive && node.HasChildren) { Collapse(node.Nodes, true); }
                node.Collapse();
            }
        }


        /// <summary>
        /// Parents are expanded before their children. Without recursive, only category rows open,
        /// showing their types.
        /// </summary>
        private void Expand(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                node.Expand();
                // Recursion runs only on nodes that have children, which stops at material and
                // adjacent rows.
                if (recursive && node.HasChildren) { Expand(node.Nodes, true); }
            }
        }


        #region Disposable logic
        /// <summary>
        /// The context menu was built with components, so it is disposed here; base.Dispose
        /// disposes the controls in the form's Controls collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion


        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. The columns are added as tree, export, group, button and grouped by,
        /// which fixes the indexes the handlers use. The grid's EditMode is EditProgrammatically
        /// and new or deleted rows are not allowed, so clicks only reach the handlers wired here.
        /// The Tools menu items are connected to their click methods, and the filter and tools
        /// button images are loaded from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardCategoryConfigurationForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.lblGroupByHelp = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.treeGridView1 = new ExpandableGridView.TreeGridView();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.btnFilter = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnTools = new System.Windows.Forms.Button();
            this.contextMenuTools = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuCollapseAll = new System.Windows.Forms.ToolStripMenuItem();
            this.objectTypesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.objectTypesAndMaterialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuExpandAll = new System.Windows.Forms.ToolStripMenuItem();
            this.objectTypesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.objectTypesMaterialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuSelectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSelectAllObjectTypes = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSelectAllObjectTypesAndMaterials = new System.Windows.Forms.ToolStripMenuItem();
            this.categoryObjectTypesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.categoryObjectTypesAndMaterialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDeselectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemizeAll = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemizeAllObjectTypes = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemizeNone = new System.Windows.Forms.ToolStripMenuItem();
            this.treeColumn = new ExpandableGridView.TreeGridColumn();
            this.exportColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.groupingActiveColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupingBtnColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupedByColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeGridView1)).BeginInit();
            this.contextMenuTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(666, 545);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.BtnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(747, 545);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.Color.White;
            this.pnlTop.Controls.Add(this.lblGroupByHelp);
            this.pnlTop.Controls.Add(this.label1);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(834, 50);
            this.pnlTop.TabIndex = 16;
            // 
            // lblGroupByHelp
            // 
            this.lblGroupByHelp.AutoSize = true;
            this.lblGroupByHelp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblGroupByHelp.Location = new System.Drawing.Point(12, 6);
            this.lblGroupByHelp.Margin = new System.Windows.Forms.Padding(3, 7, 3, 0);
            this.lblGroupByHelp.Name = "lblGroupByHelp";
            this.lblGroupByHelp.Size = new System.Drawing.Size(208, 13);
            this.lblGroupByHelp.TabIndex = 10;
            this.lblGroupByHelp.Text = "Configure which elements to export";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 26);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 7, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(446, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Specify which elements and materials you would like to export based on category an" +
    "d type.";
            // 
            // pnlLine
            // 
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLine.Location = new System.Drawing.Point(0, 50);
            this.pnlLine.Margin = new System.Windows.Forms.Padding(0);
            this.pnlLine.Name = "pnlLine";
            this.pnlLine.Size = new System.Drawing.Size(834, 1);
            this.pnlLine.TabIndex = 17;
            // 
            // treeGridView1
            // 
            this.treeGridView1.AllowUserToAddRows = false;
            this.treeGridView1.AllowUserToDeleteRows = false;
            this.treeGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.treeGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.treeGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.treeGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.treeColumn,
            this.exportColumn,
            this.groupingActiveColumn,
            this.groupingBtnColumn,
            this.groupedByColumn});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.treeGridView1.DefaultCellStyle = dataGridViewCellStyle2;
            this.treeGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.treeGridView1.ImageList = null;
            this.treeGridView1.Location = new System.Drawing.Point(12, 82);
            this.treeGridView1.MultiSelect = false;
            this.treeGridView1.Name = "treeGridView1";
            this.treeGridView1.RowHeadersVisible = false;
            this.treeGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.treeGridView1.ShowCellErrors = false;
            this.treeGridView1.ShowCellToolTips = false;
            this.treeGridView1.ShowEditingIcon = false;
            this.treeGridView1.ShowRowErrors = false;
            this.treeGridView1.Size = new System.Drawing.Size(822, 457);
            this.treeGridView1.TabIndex = 0;
            this.treeGridView1.NodeExpanding += new ExpandableGridView.ExpandingEventHandler(this.TreeGridView1_NodeExpanding);
            this.treeGridView1.TextButtonClicked += new ExpandableGridView.TextButtonClickedEventHandler(this.TreeGridView1_TextButtonClicked);
            this.treeGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.TreeGridView1_CellContentClick);
            this.treeGridView1.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.TreeGridView1_CellEnter);
            this.treeGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TreeGridView1_KeyDown);
            // 
            // txtFilter
            // 
            this.txtFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFilter.Location = new System.Drawing.Point(657, 56);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(139, 21);
            this.txtFilter.TabIndex = 20;
            this.txtFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TxtFilter_KeyDown);
            // 
            // btnFilter
            // 
            this.btnFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFilter.Image = ((System.Drawing.Image)(resources.GetObject("btnFilter.Image")));
            this.btnFilter.Location = new System.Drawing.Point(799, 54);
            this.btnFilter.Name = "btnFilter";
            this.btnFilter.Size = new System.Drawing.Size(23, 23);
            this.btnFilter.TabIndex = 21;
            this.btnFilter.UseVisualStyleBackColor = true;
            this.btnFilter.Click += new System.EventHandler(this.BtnFilter_Click);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(616, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 19;
            this.label2.Text = "&Filter:";
            // 
            // btnTools
            // 
            this.btnTools.Image = ((System.Drawing.Image)(resources.GetObject("btnTools.Image")));
            this.btnTools.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnTools.Location = new System.Drawing.Point(12, 54);
            this.btnTools.Name = "btnTools";
            this.btnTools.Size = new System.Drawing.Size(75, 23);
            this.btnTools.TabIndex = 22;
            this.btnTools.Text = "&Tools...";
            this.btnTools.UseVisualStyleBackColor = true;
            this.btnTools.Click += new System.EventHandler(this.BtnTools_Click);
            // 
            // contextMenuTools
            // 
            this.contextMenuTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuCollapseAll,
            this.menuExpandAll,
            this.toolStripSeparator2,
            this.menuSelectAll,
            this.menuDeselectAll,
            this.toolStripSeparator1,
            this.menuItemizeAll,
            this.menuItemizeNone});
            this.contextMenuTools.Name = "contextMenuTools";
            this.contextMenuTools.Size = new System.Drawing.Size(143, 148);
            // 
            // menuCollapseAll
            // 
            this.menuCollapseAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.objectTypesToolStripMenuItem1,
            this.objectTypesAndMaterialsToolStripMenuItem});
            this.menuCollapseAll.Name = "menuCollapseAll";
            this.menuCollapseAll.Size = new System.Drawing.Size(142, 22);
            this.menuCollapseAll.Text = "&Collapse All";
            // 
            // objectTypesToolStripMenuItem1
            // 
            this.objectTypesToolStripMenuItem1.Name = "objectTypesToolStripMenuItem1";
            this.objectTypesToolStripMenuItem1.Size = new System.Drawing.Size(215, 22);
            this.objectTypesToolStripMenuItem1.Text = "&Object Types";
            this.objectTypesToolStripMenuItem1.Click += new System.EventHandler(this.ObjectTypesToolStripMenuItem1_Click);
            // 
            // objectTypesAndMaterialsToolStripMenuItem
            // 
            this.objectTypesAndMaterialsToolStripMenuItem.Name = "objectTypesAndMaterialsToolStripMenuItem";
            this.objectTypesAndMaterialsToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            this.objectTypesAndMaterialsToolStripMenuItem.Text = "Object Types and &Materials";
            this.objectTypesAndMaterialsToolStripMenuItem.Click += new System.EventHandler(this.ObjectTypesAndMaterialsToolStripMenuItem_Click);
            // 
            // menuExpandAll
            // 
            this.menuExpandAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.objectTypesToolStripMenuItem,
            this.objectTypesMaterialsToolStripMenuItem});
            this.menuExpandAll.Name = "menuExpandAll";
            this.menuExpandAll.Size = new System.Drawing.Size(142, 22);
            this.menuExpandAll.Text = "&Expand All";
            // 
            // objectTypesToolStripMenuItem
            // 
            this.objectTypesToolStripMenuItem.Name = "objectTypesToolStripMenuItem";
            this.objectTypesToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            this.objectTypesToolStripMenuItem.Text = "&Object Types";
            this.objectTypesToolStripMenuItem.Click += new System.EventHandler(this.ObjectTypesToolStripMenuItem_Click);
            // 
            // objectTypesMaterialsToolStripMenuItem
            // 
            this.objectTypesMaterialsToolStripMenuItem.Name = "objectTypesMaterialsToolStripMenuItem";
            this.objectTypesMaterialsToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            this.objectTypesMaterialsToolStripMenuItem.Text = "Object Types and &Materials";
            this.objectTypesMaterialsToolStripMenuItem.Click += new System.EventHandler(this.ObjectTypesMaterialsToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(139, 6);
            // 
            // menuSelectAll
            // 
            this.menuSelectAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuSelectAllObjectTypes,
            this.menuSelectAllObjectTypesAndMaterials,
            this.categoryObjectTypesToolStripMenuItem,
            this.categoryObjectTypesAndMaterialsToolStripMenuItem});
            this.menuSelectAll.Name = "menuSelectAll";
            this.menuSelectAll.Size = new System.Drawing.Size(142, 22);
            this.menuSelectAll.Text = "&Select All";
            // 
            // menuSelectAllObjectTypes
            // 
            this.menuSelectAllObjectTypes.Name = "menuSelectAllObjectTypes";
            this.menuSelectAllObjectTypes.Size = new System.Drawing.Size(266, 22);
            this.menuSelectAllObjectTypes.Text = "&Object Types";
            this.menuSelectAllObjectTypes.Click += new System.EventHandler(this.MenuSelectAllObjectTypes_Click);
            // 
            // menuSelectAllObjectTypesAndMaterials
            // 
            this.menuSelectAllObjectTypesAndMaterials.Name = "menuSelectAllObjectTypesAndMaterials";
            this.menuSelectAllObjectTypesAndMaterials.Size = new System.Drawing.Size(266, 22);
            this.menuSelectAllObjectTypesAndMaterials.Text = "Object Types and &Materials";
            this.menuSelectAllObjectTypesAndMaterials.Click += new System.EventHandler(this.MenuSelectAllObjectTypesAndMaterials_Click);
            // 
            // categoryObjectTypesToolStripMenuItem
            // 
            this.categoryObjectTypesToolStripMenuItem.Name = "categoryObjectTypesToolStripMenuItem";
            this.categoryObjectTypesToolStripMenuItem.Size = new System.Drawing.Size(266, 22);
            this.categoryObjectTypesToolStripMenuItem.Text = "&Category Object Types";
            this.categoryObjectTypesToolStripMenuItem.Click += new System.EventHandler(this.CategoryObjectTypesToolStripMenuItem_Click);
            // 
            // categoryObjectTypesAndMaterialsToolStripMenuItem
            // 
            this.categoryObjectTypesAndMaterialsToolStripMenuItem.Name = "categoryObjectTypesAndMaterialsToolStripMenuItem";
            this.categoryObjectTypesAndMaterialsToolStripMenuItem.Size = new System.Drawing.Size(266, 22);
            this.categoryObjectTypesAndMaterialsToolStripMenuItem.Text = "Category Object Types and M&aterials";
            this.categoryObjectTypesAndMaterialsToolStripMenuItem.Click += new System.EventHandler(this.CategoryObjectTypesAndMaterialsToolStripMenuItem_Click);
            // 
            // menuDeselectAll
            // 
            this.menuDeselectAll.Name = "menuDeselectAll";
            this.menuDeselectAll.Size = new System.Drawing.Size(142, 22);
            this.menuDeselectAll.Text = "&Deselect All";
            this.menuDeselectAll.Click += new System.EventHandler(this.MenuDeselectAll_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(139, 6);
            // 
            // menuItemizeAll
            // 
            this.menuItemizeAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemizeAllObjectTypes});
            this.menuItemizeAll.Name = "menuItemizeAll";
            this.menuItemizeAll.Size = new System.Drawing.Size(142, 22);
            this.menuItemizeAll.Text = "&Group all";
            // 
            // menuItemizeAllObjectTypes
            // 
            this.menuItemizeAllObjectTypes.Name = "menuItemizeAllObjectTypes";
            this.menuItemizeAllObjectTypes.Size = new System.Drawing.Size(141, 22);
            this.menuItemizeAllObjectTypes.Text = "&Object Types";
            this.menuItemizeAllObjectTypes.Click += new System.EventHandler(this.MenuGroupAllOnObjectTypeName_Click);
            // 
            // menuItemizeNone
            // 
            this.menuItemizeNone.Name = "menuItemizeNone";
            this.menuItemizeNone.Size = new System.Drawing.Size(142, 22);
            this.menuItemizeNone.Text = "Group &none";
            this.menuItemizeNone.Click += new System.EventHandler(this.MenuGroupNone_Click);
            // 
            // treeColumn
            // 
            this.treeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.treeColumn.DefaultCellStyle = dataGridViewCellStyle9;
            this.treeColumn.DefaultNodeImage = null;
            this.treeColumn.FillWeight = 35F;
            this.treeColumn.HeaderText = "Objects";
            this.treeColumn.Name = "treeColumn";
            this.treeColumn.ReadOnly = true;
            this.treeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // exportColumn
            // 
            this.exportColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.exportColumn.FillWeight = 10F;
            this.exportColumn.HeaderText = "Export?";
            this.exportColumn.Name = "exportColumn";
            this.exportColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.exportColumn.Width = 61;
            // 
            // groupingActiveColumn
            // 
            this.groupingActiveColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.groupingActiveColumn.FillWeight = 10F;
            this.groupingActiveColumn.HeaderText = "Group";
            this.groupingActiveColumn.Name = "groupingActiveColumn";
            this.groupingActiveColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.groupingActiveColumn.Width = 60;
            // 
            // groupingBtnColumn
            // 
            this.groupingBtnColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle10.Padding = new System.Windows.Forms.Padding(10, 2, 10, 2);
            this.groupingBtnColumn.DefaultCellStyle = dataGridViewCellStyle10;
            this.groupingBtnColumn.FillWeight = 10F;
            this.groupingBtnColumn.HeaderText = "";
            this.groupingBtnColumn.Name = "groupingBtnColumn";
            this.groupingBtnColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.groupingBtnColumn.Width = 61;
            // 
            // groupedByColumn
            // 
            this.groupedByColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.groupedByColumn.FillWeight = 25F;
            this.groupedByColumn.HeaderText = "Grouped by";
            this.groupedByColumn.Name = "groupedByColumn";
            this.groupedByColumn.ReadOnly = true;
            this.groupedByColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // WizardCategoryConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(834, 580);
            this.Controls.Add(this.btnTools);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnFilter);
            this.Controls.Add(this.txtFilter);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.treeGridView1);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardCategoryConfigurationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Exported elements";
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeGridView1)).EndInit();
            this.contextMenuTools.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
