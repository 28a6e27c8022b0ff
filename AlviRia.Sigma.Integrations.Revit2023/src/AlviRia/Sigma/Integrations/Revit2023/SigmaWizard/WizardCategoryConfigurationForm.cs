/*
 * Shows an export configuration as an editable tree grid and writes the user's choices back into
 * it. PopulateFormFromConfig builds one row per category, object type, material and adjacent
 * element, and stores the model object in the row's Tag. Every handler, the filter and
 * UpdateConfigurationFromForm decide what to do from that Tag's type. Clicks and Tools-menu items
 * mostly change only cell values and the Grouped by text. The exception is switching grouping on
 * for an object type with no groupings, which adds a default Type Name entry to its
 * ParameterGroupings at once. GetAllGridRows supplies the depth-first row list that the filter,
 * the menus, validation and UpdateConfigurationFromForm all walk, and UpdateConfigurationFromForm
 * copies the export and grouping cells back onto the tagged objects.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.Grouping;
using ExpandableGridView;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// The grid's columns are, in order, the tree label, Export?, the grouping checkbox, the
    /// grouping-configuration button and the read-only Grouped by text. Code addresses them through
    /// each column's Index, and the label column is the one at index 0.
    /// </summary>
    public class WizardCategoryConfigurationForm : Form
    {
        /// <summary>
        /// Owns the non-visual components created in InitializeComponent, such as the Tools context
        /// menu, and is disposed in Dispose.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// True only while Search runs, so TreeGridView1_NodeExpanding does not re-show children
        /// that the filter has just hidden when Search expands their ancestors.
        /// </summary>
        private bool _searching = false;
        private TreeGridView treeGridView1;
        private Button btnOK;
        private Button btnCancel;
        private Panel pnlTop;
        private Label lblGroupByHelp;
        private Label label1;
        private Panel pnlLine;
        private TextBox txtFilter;
        private Button btnFilter;
        private Label label2;
        private Button btnTools;
        private ContextMenuStrip contextMenuTools;
        private ToolStripMenuItem menuSelectAll;
        private ToolStripMenuItem menuDeselectAll;
        private ToolStripMenuItem menuSelectAllObjectTypes;
        private ToolStripMenuItem menuSelectAllObjectTypesAndMaterials;
        private ToolStripMenuItem menuCollapseAll;
        private ToolStripMenuItem menuExpandAll;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem objectTypesToolStripMenuItem1;
        private ToolStripMenuItem objectTypesAndMaterialsToolStripMenuItem;
        private ToolStripMenuItem objectTypesToolStripMenuItem;
        private ToolStripMenuItem objectTypesMaterialsToolStripMenuItem;
        private ToolStripMenuItem categoryObjectTypesToolStripMenuItem;
        private ToolStripMenuItem categoryObjectTypesAndMaterialsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuItemizeAll;
        private ToolStripMenuItem menuItemizeAllObjectTypes;
        private ToolStripMenuItem menuItemizeNone;
        /// <summary>
        /// Column 0; holds the "Category:", "Type:", "Material:" or "Adjacent:" label text that
        /// Search matches against.
        /// </summary>
        private TreeGridColumn treeColumn;
        private DataGridViewCheckBoxColumn exportColumn;
        /// <summary>
        /// Declared as a text box column, but PopulateFormFromConfig replaces this cell on category
        /// and object type rows with a bool checkbox cell, so only those rows can be toggled or
        /// read as bool here.
        /// </summary>
        private DataGridViewTextBoxColumn groupingActiveColumn;
        /// <summary>
        /// Also a text box column; object type rows that have available grouping parameters get a
        /// "..." button cell in its place, which opens the grouping dialog.
        /// </summary>
        private DataGridViewTextBoxColumn groupingBtnColumn;
        /// <summary>
        /// Shows the grouping parameter names as "[A;B]"; its background is grey (Control colour)
        /// while grouping is off and white while it is on.
        /// </summary>
        private DataGridViewTextBoxColumn groupedByColumn;

        /// <summary>
        /// Category configuration window
        /// </summary>
        /// <param name="config"></param>
        /// <param name="exportConfigurationData"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public WizardCategoryConfigurationForm(ExportConfiguration.ExportConfiguration config, IExportConfigurationData exportConfigurationData)
        {
            // Builds the controls and columns first, since the population step reads the column
            // indexes they define.
            InitializeComponent();

            // verify inputs
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            if (exportConfigurationData == null)
            {
                throw new ArgumentNullException(nameof(exportConfigurationData));
            }

            // populate form from config
            PopulateFormFromConfig(config);
        }

        /// <summary>
        /// Rebuilds the grid from config: each category becomes a top-level node, its object types
        /// become children, and each object type's materials and adjacent elements become
        /// grandchildren. Cells are seeded from the model's Export and Grouping flags, and a node
        /// is expanded when a child of it is marked for export, so those children are visible.
        /// </summary>
        private void PopulateFormFromConfig(ExportConfiguration.ExportConfiguration config)
        {
            // config is null
            if (config == null)
            {
                return;
            }

            // Existing rows are removed so the grid reflects only this config.
            treeGridView1.Rows.Clear();

            // populate treeview
            foreach (var category in config.Categories.Values.OrderByDescending(cat => cat.Name))
            {
                // Categories are taken in descending name order, and each is inserted at position
                // 0 because rowIndex restarts at 0 per category, so the grid ends up ascending.
                // Example: Walls is inserted, then Doors, leaving Doors above Walls.
                int rowIndex = 0;

                // add category node to tree
                var categoryNode = new TreeGridNode();
                treeGridView1.Nodes.Insert(rowIndex, categoryNode);
                rowIndex++;

                // set category cell values
                categoryNode.Cells[0].Value = $"Category: {category.Name}";
                // The Export? value comes straight from the category flag;
                // UpdateConfigurationFromForm later casts it back to bool.
                categoryNode.Cells[this.exportColumn.Index].Value = category.Export;
                // for grouping columns, set the object types object 
                categoryNode.Cells[this.groupingActiveColumn.Index] = new DataGridViewCheckBoxCell
                {
                    ValueType = typeof(bool),
                    Value = category.ObjectTypes.All(t => t.Value.Grouping)
                };
                // The category grouping box set just above is checked only when every object type
                // groups; All returns true for a category with no object types. The Tag links the
                // row back to its ExportCategory for later handlers.
                categoryNode.Tag = category;
                // set the category node row color
                categoryNode.DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;

                // object types
                foreach (var objectType in category.ObjectTypes.Values.OrderBy(o => o.Name))
                {
                    // grouped?
                    bool grouped = objectType.ParameterGroupings.Any();

                    // add object type node to tree
                    var objectTypeNode = new TreeGridNode();
                    // Object types are appended in ascending name order beneath their category.
                    categoryNode.Nodes.Add(objectTypeNode);

                    // set object type cell values
                    objectTypeNode.Cells[0].Value = $"Type: {objectType.Name}";
                    objectTypeNode.Cells[this.exportColumn.Index].Value = objectType.Export;
                    // Each object type gets its own bool checkbox cell seeded from Grouping, so
                    // the grouping column can be toggled and read as bool on this row.
                    objectTypeNode.Cells[this.groupingActiveColumn.Index] = new DataGridViewCheckBoxCell { ValueType = typeof(bool), Value = objectType.Grouping };
                    // The button and Grouped by text are added only when there are parameters to
                    // group by; otherwise the row keeps plain text cells in those columns.
                    if (objectType.AvailableGroupingParameters.Any())
                    {
                        objectTypeNode.Cells[this.groupingBtnColumn.Index].ValueType = typeof(DataGridViewButtonCell);
                        objectTypeNode.Cells[this.groupingBtnColumn.Index] = new DataGridViewButtonCell
                        {
                            Value = "..."
                        };
                        // Example: groupings on parameters Mark and Level display as
                        // "[Mark;Level]"; no groupings display as an empty string.
                        objectTypeNode.Cells[this.groupedByColumn.Index].Value = grouped
                            ? $"[{string.Join(";", objectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name))}]"
                            : "";
                        // With grouping off, the cell is greyed out but keeps its text.
                        if (!objectType.Grouping)
                        {
                            objectTypeNode.Cells[this.groupedByColumn.Index].Style.BackColor = System.Drawing.SystemColors.Control;
                        }
                    }
                    objectTypeNode.Tag = objectType;

                    // if objecttype should be exported, expand category node
                    if (objectType.Export && categoryNode.DataGridView != null)
                    {
                        // Expand is called only when the node is attached to a grid, that is, when
                        // its DataGridView is not null.
                        categoryNode.Expand();
                    }

                    // materials
                    foreach (var material in objectType.Materials.Values.OrderByDescending(o => o.Name))
                    {
                        // add material node to tree
                        var materialNode = new TreeGridNode();
                        // Under each object type, materials come first, appended in descending
                        // name order, followed by adjacent elements in the same order.
                        objectTypeNode.Nodes.Add(materialNode);

                        // set material cell values
                        materialNode.Cells[0].Value = $"Material: {material.Name}";
                        materialNode.Cells[this.exportColumn.Index].Value = material.Export;
                        materialNode.Tag = material;

                        // if material should be exported, expand objecttype node
                        if (material.Export && objectTypeNode.DataGridView != null)
                        {
                            // The same attachment check applies one level down, for the object
                            // type row.
                            objectTypeNode.Expand();
                        }
                    }

                    // adjacent elements
                    foreach (var adjacentElement in objectType.AdjacentElements.Values.OrderByDescending(o => o.Name))
                    {
                        // add adjacent element node to tree
                        var adjacentNode = new TreeGridNode();
                        // Adjacent elements carry only a label, an export flag and their model
                        // object; they get no grouping cells.
                        objectTypeNode.Nodes.Add(adjacentNode);
                        adjacentNode.Cells[0].Value = $"Adjacent: {adjacentElement.Name}";
                        adjacentNode.Cells[this.exportColumn.Index].Value = adjacentElement.Export;
                        adjacentNode.Tag = adjacentElement;

                        // if adjacent element should be exported, expand objecttype node
                        if (adjacentElement.Export && objectTypeNode.DataGridView != null)
                        {
                            objectTypeNode.Expand();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Space on the label column toggles expansion of the current row through
        /// ExpandCollapseGridNode with expandOnly false; in other columns the grid handles Space
        /// itself.
        /// </summary>
        private void TreeGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && treeGridView1.CurrentCell.ColumnIndex == 0)
            {
                // expand/collapse or perform action on checkbox
                this.ExpandCollapseGridNode(this.treeGridView1.CurrentRow.RowIndex, false);
            }
        }

        /// <summary>
        /// Because the grid's EditMode is EditProgrammatically, clicking a checkbox does not change
        /// it by itself; this handler computes the new value and applies it, possibly to child rows
        /// as well. Header clicks (row index below 0) are ignored.
        /// </summary>
        private void TreeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && treeGridView1.Rows[e.RowIndex] is TreeGridNode treeGridViewRow)
            {
                if (e.ColumnIndex == this.exportColumn.Index)
                {
                    // export checkbox clicked, toggle setting recursively
                    if (treeGridViewRow.Cells[this.exportColumn.Index] is DataGridViewCheckBoxCell chk)
                    {
                        // The new value is the negation of the current one, with null treated as
                        // unchecked: false becomes true, true becomes false and null becomes true.
                        // With recurse false, a category click sets its object types, and an
                        // object type click clears its materials only when unticking.
                        this.ToggleNodesExportSelection(treeGridViewRow, !(bool?)chk.Value ?? true, false);
                    }
                }
                else if (e.ColumnIndex == this.groupingActiveColumn.Index)
                {
                    // grouping checkbox clicked or toggle setting recursively
                    if (treeGridViewRow.Cells[this.groupingActiveColumn.Index] is DataGridViewCheckBoxCell chk)
                    {
                        // when clicking in the checkbox column, consider the node to be the object type
                        this.ToggleNodesGroupSelection(treeGridViewRow, !(bool?)chk.Value ?? true, true);
                    }
                }
                else if (e.ColumnIndex == this.groupingBtnColumn.Index && treeGridViewRow.Cells[this.groupingBtnColumn.Index] is DataGridViewButtonCell btn)
                {
                    // grouping config button clicked on objecttype row
                    if (treeGridViewRow.Tag is ExportObjectType o)
                    {
                        // set active grouping activestate
                        using (GroupingConfiguration groupingConfig = new GroupingConfiguration(o))
                        {
                            // ShowDialog returns a nullable bool; only an explicit true applies
                            // changes, and null counts the same as cancel. The row's grouping box
                            // and Grouped by text are then refreshed from o's Grouping and
                            // ParameterGroupings.
                            if (groupingConfig.ShowDialog().GetValueOrDefault())
                            {
                                // update active grouping state
                                if (treeGridViewRow.Cells[this.groupingActiveColumn.Index] is DataGridViewCheckBoxCell groupingActiveCheckbox)
                                {
                                    groupingActiveCheckbox.Value = o.Grouping;
                                }

                                // update grouped by activestate from grouping schema
                                if (treeGridViewRow.Cells[this.groupedByColumn.Index] is DataGridViewTextBoxCell chkGroupedBy)
                                {
                                    chkGroupedBy.Value = $"[{string.Join(";", o.ParameterGroupings.Select(pair => pair.Item1.Definition.Name))}]";
                                    chkGroupedBy.Style.BackColor = System.Drawing.Color.White;
                                }
                            }
                            groupingConfig.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the node shown at grid row rowIndex, or only expands it when expandOnly is set,
        /// searching the whole tree from the top-level nodes.
        /// </summary>
        private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly)
        {
            return this.ExpandCollapseGridNode(treeGridView1.Nodes, rowIndex, expandOnly);
        }

        /// <summary>
        /// Depth-first search: each node's RowIndex is compared with rowIndex, and its children are
        /// searched before the next sibling. Returns true as soon as a node is found and acted on,
        /// which ends every enclosing loop; false means no node has that index.
        /// </summary>
        private bool ExpandCollapseGridNode(TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeGridNode nod = nodes[i];
                if (nod.RowIndex == rowIndex)
                {
                    // expandOnly forces Expand; otherwise a collapsed node is expanded and an
                    // expanded one is collapsed.
                    if (expandOnly || !nod.IsExpanded)
                    {
                        nod.Expand();
                    }
                    else
                    {
                        nod.Collapse();
                    }
                    return true;
                }

                if (this.ExpandCollapseGridNode(nod.Nodes, rowIndex, expandOnly))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the grid state onto the model objects held in the row Tags, which are the objects
        /// of the config given to the constructor; _config itself is touched only for
        /// ExportAllCategories, UpdateSigmaFile and SigmaFileName. ExportAllCategories is turned
        /// off because the per-row flags now decide. Any ParameterGroupings entries added by the
        /// grouping toggles are already on the objects; only Export and Grouping are written here.
        /// </summary>
        internal void UpdateConfigurationFromForm(ExportConfiguration.ExportConfiguration _config)
        {
            // override existing config settings
            _config.ExportAllCategories = false;

            // get export configuration from treeview objects
            foreach (var row in this.GetAllGridRows())
            {
                var tag = row.Tag;

                // export categories
                if (tag is ExportCategory category)
                {
                    // The bool casts rely on every export cell holding a bool, seeded from a model
                    // flag and later set only to true or false by the handlers.
                    category.Export = (bool)row.Cells[this.exportColumn.Index].Value;
                }

                // export objecttypes
                if (tag is ExportObjectType objectType)
                {
                    objectType.Export = (bool)row.Cells[this.exportColumn.Index].Value;

                    // grouping
                    var grouping = (bool)row.Cells[this.groupingActiveColumn.Index].Value;
                    // Grouping is read back only from object type rows; the category grouping box
                    // is display-only and is never written to the model.
                    if (objectType.Grouping != grouping)
                    {
                        objectType.Grouping = grouping;

                        // grouping changed, the previously generated file no longer applies
                        if (_config.UpdateSigmaFile)
                        {
                            // A real change of grouping invalidates the earlier file choice, so
                            // the file name is cleared and UpdateSigmaFile is switched off.
                            // Example: a type that was grouped and is now unticked resets both;
                            // ticking and unticking it again within the dialog leaves them alone,
                            // because the values then match.
                            _config.SigmaFileName = string.Empty;
                            _config.UpdateSigmaFile = false;
                        }
                    }
                }

                // export materials
                if (tag is ExportMaterial material)
                {
                    material.Export = (bool)row.Cells[this.exportColumn.Index].Value;
                }

                // export adjacent elements
                if (tag is ExportAdjacentElement adjacent)
                {
                    adjacent.Export = (bool)row.Cells[this.exportColumn.Index].Value;
                }
            }
        }

        private void TreeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e) { }

        /// <summary>
        /// When the entered cell is a text-button cell, its button is shown only on object type and
        /// material rows; other cells are left unchanged.
        /// </summary>
        private void TreeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            var row = treeGridView1.Rows[e.RowIndex];

            // restrict grouping button to certain objects
            if (row.Cells[e.ColumnIndex] is DataGridViewTextButtonCell btnCell)
            {
                btnCell.ShowButton = row.Tag is ExportObjectType || row.Tag is ExportMaterial;
            }
        }

        /// <summary>
        /// OK has no DialogResult of its own, unlike Cancel, so the form closes only when
        /// validation passes and this handler sets OK.
        /// </summary>
        private void BtnOK_Click(object sender, EventArgs e)
        {
            if (this.VerifyFormData())
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Passes as soon as any row at any level (category, object type, material or adjacent
        /// element) has a true Export? value; null cells are skipped rather than cast. Example:
        /// with every box cleared except one material, validation still passes.
        /// </summary>
        private bool VerifyFormData()
        {
            bool catExportFound = false;

            // verify at least one category was set to export
            foreach (var row in this.GetAllGridRows())
            {
                // export categories
                if (row.Cells[this.exportColumn.Index].Value != null && (bool)row.Cells[this.exportColumn.Index].Value)
                {
                    catExportFound = true;
                    break;
                }
            }

            // On failure the user is told why and the form stays open.
            if (!catExportFound)
            {
                // show message
                MessageBox.Show("Please select at least one category to export.", "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return catExportFound;
        }

        private void BtnFilter_Click(object sender, EventArgs e)
        {
            // The filter button and Enter in the filter box both call Search with the current
            // text.
            this.Search(this.txtFilter.Text);
        }

        /// <summary>
        /// Expands the chain from the topmost ancestor down to node: the recursion reaches the top
        /// first, so each parent is expanded before its child.
        /// </summary>
        private void ExpandNodeRecursivelyFromTop(TreeGridNode node)
        {
            if (node == null)
            {
                return;
            }

            ExpandNodeRecursivelyFromTop(node.Parent);
            node.Expand();
        }

        /// <summary>
        /// Filters the grid with a case-insensitive regular expression applied to each row's label.
        /// Rows are visited parent-first, so a parent that fails the pattern is hidden first and
        /// made visible again when one of its descendants matches. Example: "door" keeps "Category:
        /// Doors" but hides its child "Type: Single"; a "Type: Door 900" row under a non-matching
        /// category makes that category visible again and expands the path to it.
        /// </summary>
        private void Search(string searchFor)
        {
            Regex regexHighlight;
            try
            {
                // An invalid pattern such as "[" throws ArgumentException; the search then returns
                // without changing any row.
                regexHighlight = new Regex(searchFor, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }
            catch (ArgumentException)
            {
                return;
            }
            // Must stay true across the whole loop so the Expand calls below do not trigger
            // NodeExpanding's re-show of hidden children.
            _searching = true;
            foreach (var row in GetAllGridRows())
            {
                // A null label is matched as an empty string.
                string cellText = row.Cells[treeColumn.Index].Value == null ? "" : (string)row.Cells[treeColumn.Index].Value;

                // row doesn't match, wash it away
                if (!regexHighlight.IsMatch(cellText))
                {
                    row.Visible = false;
                }
                else
                {
                    // show all rows up to the row
                    for (var node = row; node != null; node = node.Parent)
                    {
                        node.Visible = true;
                        // With an empty filter every row matches and is shown, but nothing is
                        // expanded, so the tree keeps its current expansion.
                        if (!string.IsNullOrEmpty(searchFor))
                        {
                            this.ExpandNodeRecursivelyFromTop(node);
                        }
                    }
                }
            }
            _searching = false;
        }

        /// <summary>
        /// Flattens the tree into a list in pre-order, each node before its children, and includes
        /// hidden rows and rows in collapsed branches.
        /// </summary>
        private List<TreeGridNode> GetAllGridRows()
        {
            List<TreeGridNode> rows = new List<TreeGridNode>();
            this.GetAllGridRowsRecursively(rows, treeGridView1.Nodes);
            return rows;
        }

        private void GetAllGridRowsRecursively(List<TreeGridNode> rows, TreeGridNodeCollection nodes)
        {
            foreach (TreeGridNode nod in nodes)
            {
                rows.Add(nod);
                this.GetAllGridRowsRecursively(rows, nod.Nodes);
            }
        }

        /// <summary>
        /// When the user expands a node outside a search, all its direct children are made visible
        /// again, which undoes the filter's hiding at that level.
        /// </summary>
        private void TreeGridView1_NodeExpanding(object sender, ExpandingEventArgs e)
        {
            // Search expands the ancestors of matches itself; the rows it hid stay hidden.
            if (_searching)
                return;
            foreach (DataGridViewRow row in e.Node.Nodes)
            {
                row.Visible = true;
            }
        }

        /// <summary>
        /// Enter runs the filter; setting Handled stops the key from being processed further.
        /// </summary>
        private void TxtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.Search(this.txtFilter.Text);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ticks Export? on every object type row and expands its category so the change is
        /// visible; categories, materials and adjacent elements keep their state.
        /// </summary>
        private void MenuSelectAllObjectTypes_Click(object sender, EventArgs e)
        {
            foreach (var row in this.GetAllGridRows())
            {
                if (row.Tag is ExportObjectType)
                {
                    // mark row as selected
                    if (row.Cells[this.exportColumn.Index] is DataGridViewCheckBoxCell chk)
                    {
                        // expand category node
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                        {
                            row.Parent.Expand();
                        }

                        // set node export checkbox
                        chk.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the Tools menu just below the button's bottom-left corner.
        /// </summary>
        private void BtnTools_Click(object sender, EventArgs e)
        {
            this.contextMenuTools.Show(this.btnTools, 0, this.btnTools.Height);
        }

        /// <summary>
        /// Like the object-types variant, but materials are ticked too; a material's parent is its
        /// object type, so those rows get expanded. Adjacent elements are not included.
        /// </summary>
        private void MenuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
        {
            foreach (var row in this.GetAllGridRows())
            {
                if (row.Tag is ExportObjectType || row.Tag is ExportMaterial)
                {
                    // mark row as selected
                    if (row.Cells[this.exportColumn.Index] is DataGridViewCheckBoxCell chk)
                    {
                        // expand category node
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                        {
                            row.Parent.Expand();
                        }

                        // set node export checkbox
                        chk.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Ticks the current row's category and all of its object types (recurse false); their
        /// materials keep their state.
        /// </summary>
        private void CategoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // get category node
            var node = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(node, true, false);
        }

        /// <summary>
        /// With recurse true, the whole category subtree of object types and materials is ticked,
        /// each child being set by the recursive call.
        /// </summary>
        private void CategoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // get category node
            var node = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(node, true, true);
        }

        /// <summary>
        /// Sets node's own Export? box, then walks its object type and material children, skipping
        /// adjacent elements. In the loop, a child box is set directly when recurse is false and
        /// the child is an object type, or whenever checkValue is false. With recurse true, each
        /// qualifying child is also passed to a recursive call that sets its own box. Cases: a
        /// category ticked without recurse ticks its object types; an object type unticked clears
        /// its materials; an object type ticked without recurse leaves its materials unchanged.
        /// </summary>
        private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            if (node.Cells[this.exportColumn.Index] is DataGridViewCheckBoxCell chk)
            {
                chk.Value = checkValue;
            }

            // mark child nodes as selected
            foreach (TreeGridNode childNode in node.Nodes)
            {
                var tag = childNode.Tag;

                // apply on object types and materials
                if (tag is ExportObjectType || tag is ExportMaterial)
                {
                    if (childNode.Cells[this.exportColumn.Index] is DataGridViewCheckBoxCell chk2)
                    {
                        // expand category node
                        if (childNode.Parent != null && childNode.Parent.DataGridView != null && !childNode.Parent.IsExpanded)
                        {
                            // The parent here is node itself; it is expanded so the changed
                            // children are shown.
                            childNode.Parent.Expand();
                        }

                        // set node export checkbox              
                        if (!recurse && tag is ExportObjectType || !checkValue)
                        {
                            chk2.Value = checkValue;
                        }
                    }

                    // recursive 
                    if (recurse)
                    {
                        ToggleNodesExportSelection(childNode, checkValue, recurse);
                    }
                }
            }
        }

        /// <summary>
        /// Method toggles group selection
        /// </summary>
        /// <param name="node"></param>
        /// <param name="checkValue"></param> 
        /// <param name="recurse"></param>
        private void ToggleNodesGroupSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            // Sets node's grouping box and, for an object type, refreshes its Grouped by text.
            // Switching on with no groupings adds a "Type Name" grouping with a "*" value list to
            // the model at once, if that parameter is available. Switching off keeps the existing
            // groupings and only clears the display. With recurse, unticking an object type also
            // unticks its category, while a category passes the value on to every object type
            // child.
            var tag = node.Tag;

            // ignore materials and adjacent objects
            if (tag is ExportMaterial || tag is ExportAdjacentElement)
            {
                // Materials and adjacent elements have no grouping checkbox, so they are left
                // alone.
                return;
            }

            var chk = node.Cells[this.groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
            // Only category and object type rows have a checkbox cell here; for other rows the
            // cast yields null.
            if (chk != null)
            {
                // set grouping value
                chk.Value = checkValue;
            }

            // if object type, set columns values
            if (node.Tag is ExportObjectType exportObjectType)
            {
                // the object's Grouping is written from the cell in UpdateConfigurationFromForm

                // set grouping schema column 
                var groupedByTextBox = node.Cells[this.groupedByColumn.Index] as DataGridViewTextBoxCell;

                // if grouping activestate is true and there is no grouping schema associated, create a default entry , else leave as is
                if ((bool)chk.Value)
                {
                    // set display value only, grouping schema and active checkbox is set in different procedures
                    if (exportObjectType.ParameterGroupings.Any())
                    {
                        groupedByTextBox.Value = $"[{string.Join(";", exportObjectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name))}]";
                    }
                    else
                    {
                        // get parameter definition for Type Name
                        var typeParam = exportObjectType.AvailableGroupingParameters
                            .FirstOrDefault(d => d.Definition.Name == "Type Name");

                        // If no "Type Name" parameter is available, no grouping is added and the
                        // Grouped by text keeps its previous value.
                        if (typeParam != null)
                        {
                            // set 
                            exportObjectType.ParameterGroupings.Add((typeParam, new List<string> { "*" }));
                            groupedByTextBox.Value = $"[{typeParam.Definition.Name}]";
                        }
                    }

                    groupedByTextBox.Style.BackColor = System.Drawing.Color.White;
                }
                else
                {
                    // Turning grouping off clears the text but keeps ParameterGroupings, so
                    // turning it back on shows the same groupings again.
                    groupedByTextBox.Value = "";
                    groupedByTextBox.Style.BackColor = System.Drawing.SystemColors.Control;
                }
            }

            // recurse?
            if (!recurse)
            {
                return;
            }

            // grouping doesn't apply to adjacent elements and materials
            if (tag is ExportObjectType)
            {
                // Only unticking propagates upward, since the category box means that all of its
                // types are grouped. Ticking a type does not re-tick the category, even when all
                // its siblings are now grouped.
                if (!checkValue)
                {
                    // mark parent category nodes as not grouped
                    this.ToggleNodesGroupSelection(node.Parent, checkValue, false);
                }
            }
            else
            {
                // recurse down the tree
                foreach (TreeGridNode childNode in node.Nodes)
                {
                    // For a category row with recurse, each object type child gets the same value
                    // and the same display refresh as above.
                    tag = childNode.Tag;

                    // apply on object types
                    if (tag is ExportObjectType exportObjectChildType)
                    {
                        if (childNode.Cells[this.groupingActiveColumn.Index] is DataGridViewCheckBoxCell chk2)
                        {
                            // expand category node
                            if (childNode.Parent != null && childNode.Parent.DataGridView != null && !childNode.Parent.IsExpanded)
                            {
                                // The parent is node itself; expanding it shows the changed rows.
                                childNode.Parent.Expand();
                            }

                            // set node export checkbox              
                            chk2.Value = checkValue;

                            // set grouping schema column 
                            var groupedByTextBox = childNode.Cells[this.groupedByColumn.Index] as DataGridViewTextBoxCell;

                            // if grouping activestate is true and there is no grouping schema associated, create a default entry , else leave as is
                            if ((bool)chk2.Value)
                            {
                                // set display value only, grouping schema and active checkbox is set in different procedures
                                if (exportObjectChildType.ParameterGroupings.Any())
                                {
                                    groupedByTextBox.Value = $"[{string.Join(";", exportObjectChildType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name))}]";
                                }
                                else
                                {
                                    // get parameter definition for Type Name
                                    var typeParam = exportObjectChildType.AvailableGroupingParameters
                                        .FirstOrDefault(d => d.Definition.Name == "Type Name");

                                    if (typeParam != null)
                                    {
                                        // set 
                                        exportObjectChildType.ParameterGroupings.Add((typeParam, new List<string> { "*" }));
                                        groupedByTextBox.Value = $"[{typeParam.Definition.Name}]";
                                    }
                                }

                                groupedByTextBox.Style.BackColor = System.Drawing.Color.White;
                            }
                            else
                            {
                                groupedByTextBox.Value = "";
                                groupedByTextBox.Style.BackColor = System.Drawing.SystemColors.Control;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up through Parent until it reaches a row tagged with an ExportCategory; a category
        /// row returns itself.
        /// </summary>
        private TreeGridNode FindCategoryNode(TreeGridNode node)
        {
            while (!(node.Tag is ExportCategory))
            {
                node = node.Parent;
            }
            return node;
        }

        /// <summary>
        /// Clears Export? on every row at every level; grouping settings are not touched.
        /// </summary>
        private void MenuDeselectAll_Click(object sender, EventArgs e)
        {
            // unmark all rows
            foreach (var row in this.GetAllGridRows())
            {
                if (row.Cells[this.exportColumn.Index] is DataGridViewCheckBoxCell chk)
                {
                    chk.Value = false;
                }
            }
        }

        /// <summary>
        /// Ticks the grouping box on every object type row and applies the same Grouped by refresh
        /// and default Type Name grouping as ToggleNodesGroupSelection; category boxes are not
        /// updated.
        /// </summary>
        private void MenuGroupAllOnObjectTypeName_Click(object sender, EventArgs e)
        {
            foreach (var row in this.GetAllGridRows())
            {
                var tag = row.Tag;

                // export objecttypes
                if (tag is ExportObjectType objectType)
                {
                    // grouping
                    if (row.Cells[this.groupingActiveColumn.Index] is DataGridViewCheckBoxCell chk)
                    {
                        // activate grouping
                        chk.Value = true;

                        // set grouping values
                        if (row.Cells[this.groupedByColumn.Index] is DataGridViewTextBoxCell chk2)
                        {
                            // set display value only, grouping schema and active checkbox is set in different procedures
                            if (objectType.ParameterGroupings.Any())
                            {
                                chk2.Value = $"[{string.Join(";", objectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name))}]";
                            }
                            else
                            {
                                // get parameter definition for Type Name
                                var typeParam = objectType.AvailableGroupingParameters
                                    .FirstOrDefault(d => d.Definition.Name == "Type Name");

                                if (typeParam != null)
                                {
                                    // set 
                                    objectType.ParameterGroupings.Add((typeParam, new List<string> { "*" }));
                                    chk2.Value = $"[{typeParam.Definition.Name}]";
                                }
                            }

                            chk2.Style.BackColor = System.Drawing.Color.White;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unticks grouping on every object type and greys its Grouped by cell but, unlike
        /// ToggleNodesGroupSelection, leaves the text and the category boxes as they are.
        /// </summary>
        private void MenuGroupNone_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in this.GetAllGridRows())
            {
                var tag = row.Tag;

                // export objecttypes
                if (tag is ExportObjectType o)
                {
                    // grouping
                    if (row.Cells[this.groupingActiveColumn.Index] is DataGridViewCheckBoxCell chk)
                    {
                        // deactivate grouping
                        chk.Value = false;

                        // grey out grouped by column
                        if (tag is ExportObjectType objectType)
                        {
                            // the object's Grouping is written from the cell in UpdateConfigurationFromForm

                            var groupedByTextBox = row.Cells[this.groupedByColumn.Index] as DataGridViewTextBoxCell;
                            groupedByTextBox.Style.BackColor = System.Drawing.SystemColors.Control;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The "Object Types" entry under Expand All expands only the top-level category rows.
        /// </summary>
        private void ObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, false);
        }

        /// <summary>
        /// The "Object Types and Materials" entry under Expand All expands every level.
        /// </summary>
        private void ObjectTypesMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, true);
        }

        /// <summary>
        /// The "Object Types" entry under Collapse All collapses only the categories.
        /// </summary>
        private void ObjectTypesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, false);
        }

        /// <summary>
        /// The "Object Types and Materials" entry under Collapse All collapses every level.
        /// </summary>
        private void ObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, true);
        }

        /// <summary>
        /// With recursive set, children are collapsed before their parent (post-order), while they
        /// are still shown in the grid.
        /// </summary>
        private void Collapse(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                if (recursive && node.HasChildren)
                {
                    this.Collapse(node.Nodes, true);
                }
                node.Collapse();
            }
        }

        /// <summary>
        /// Parents are expanded before their children (pre-order), so each child is already shown
        /// by the time it is expanded.
        /// </summary>
        private void Expand(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                node.Expand();
                if (recursive && node.HasChildren)
                {
                    this.Expand(node.Nodes, true);
                }
            }
        }

        #region Form Designer
        /// <summary>
        /// Disposes the component container, and with it the Tools menu, before the base form's own
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and the five grid columns in the order the handlers rely on, and
        /// wires the grid, filter, button and menu events. Cancel carries DialogResult Cancel and
        /// closes the form directly, while OK goes through BtnOK_Click. "Group all &gt; Object
        /// Types" calls MenuGroupAllOnObjectTypeName_Click and "Group none" calls
        /// MenuGroupNone_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WizardCategoryConfigurationForm));
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle14 = new DataGridViewCellStyle();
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
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.treeColumn.DefaultCellStyle = dataGridViewCellStyle3;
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
            dataGridViewCellStyle14.Padding = new System.Windows.Forms.Padding(10, 2, 10, 2);
            this.groupingBtnColumn.DefaultCellStyle = dataGridViewCellStyle14;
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
