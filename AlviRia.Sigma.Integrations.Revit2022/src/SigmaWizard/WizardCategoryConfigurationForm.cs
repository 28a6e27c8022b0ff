/*
 * Shows an export configuration as a tree grid of categories, object types, materials and adjacent
 * elements, and lets the user choose which rows to export and which object types to group. The
 * constructor builds the tree with PopulateFormFromConfig, which stores each configuration object
 * in its row's Tag. From then on the handlers mostly edit grid cells, and the Tag's type decides
 * what a row may do. The exceptions are the grouping handlers and the grouping dialog, which also
 * change an object type's ParameterGroupings straight away. UpdateConfigurationFromForm later
 * copies the cell values back into the tagged objects. GetAllGridRows is the shared depth-first
 * walk behind search, bulk selection, validation and the write-back.
 */
using AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration;
using ExpandableGridView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2022.SigmaWizard
{
    public partial class WizardCategoryConfigurationForm : Form
    {
        /// <summary>
        /// Both arguments must be non-null, or ArgumentNullException is thrown;
        /// exportConfigurationData is only checked here. InitializeComponent runs first because
        /// PopulateFormFromConfig reads the indices of the designer-created columns.
        /// </summary>
        public WizardCategoryConfigurationForm(ExportConfiguration.ExportConfiguration config, IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();

            if (config == null) throw new ArgumentNullException(nameof(config));
            if (exportConfigurationData == null) throw new ArgumentNullException(nameof(exportConfigurationData));

            PopulateFormFromConfig(config);
        }

        /// <summary>
        /// Each category is inserted at position 0 while the categories are iterated in descending
        /// name order, so the grid ends up ascending: for B then A, B goes in at 0 and then A goes
        /// in at 0, giving A, B. pos is reset to 0 on every pass, so each insert uses 0.
        /// </summary>
        private void PopulateFormFromConfig(ExportConfiguration.ExportConfiguration config)
        {
            if (config == null) return;

            treeGridView1.Rows.Clear();

            foreach (var cat in config.Categories.Values.OrderByDescending(cat => cat.Name))
            {
                int pos = 0;
                var catNode = new TreeGridNode();
                treeGridView1.Nodes.Insert(pos, catNode);
                pos++;
                catNode.Cells[0].Value = string.Format("Category: {0}", cat.Name);
                catNode.Cells[exportColumn.Index].Value = cat.Export;
                // The text cell is replaced with a bool checkbox cell. It is ticked only when
                // every object type of the category groups; a category with no object types gets
                // true, because All on an empty set is true.
                catNode.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell { ValueType = typeof(bool), Value = cat.ObjectTypes.All(t => t.Value.Grouping) };

                catNode.Tag = cat;
                catNode.DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;

                // Object types are appended in ascending name order under their category.
                foreach (var type in cat.ObjectTypes.Values.OrderBy(o => o.Name))
                {
                    var hasParameterGroupings = type.ParameterGroupings.Any();
                    var typeNode = new TreeGridNode();
                    catNode.Nodes.Add(typeNode);
                    typeNode.Cells[0].Value = string.Format("Type: {0}", type.Name);
                    typeNode.Cells[exportColumn.Index].Value = type.Export;
                    typeNode.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell { ValueType = typeof(bool), Value = type.Grouping };
                    // The "..." button and the grouped-by text appear only for types that have
                    // grouping parameters to offer. Other types keep a plain text cell, so the
                    // click handler's button-cell test ignores them.
                    if (type.AvailableGroupingParameters.Any())
                    {
                        typeNode.Cells[groupingBtnColumn.Index].ValueType = typeof(DataGridViewButtonCell);
                        typeNode.Cells[groupingBtnColumn.Index] = new DataGridViewButtonCell() { Value = "..." };
                        // Shows each grouping parameter's definition name inside brackets, joined
                        // by semicolons; for example, groupings on "Type Name" and "Mark" give
                        // "[Type Name;Mark]".
                        typeNode.Cells[groupedByColumn.Index].Value = hasParameterGroupings ? "[" + string.Join(";", type.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]" : "";
                        // A grey background marks the grouped-by text as inactive while grouping
                        // is off.
                        if (!type.Grouping)
                        {
                            typeNode.Cells[groupedByColumn.Index].Style.BackColor = System.Drawing.SystemColors.Control;
                        }
                    }

                    typeNode.Tag = type;
                    // Expansion is attempted only when the node is already part of the grid, so a
                    // category opens when any of its types is exported.
                    if (type.Export) if (catNode.DataGridView != null) catNode.Expand();

                    // Materials are appended in descending name order, followed by adjacent
                    // elements, also in descending order. An exported child opens its type row.
                    foreach (var material in type.Materials.Values.OrderByDescending(o => o.Name))
                    {
                        var matNode = new TreeGridNode();
                        typeNode.Nodes.Add(matNode);
                        matNode.Cells[0].Value = string.Format("Material: {0}", material.Name);
                        matNode.Cells[exportColumn.Index].Value = material.Export;
                        matNode.Tag = material;
                        if (material.Export) if (typeNode.DataGridView != null) typeNode.Expand();
                    }

                    foreach (var adjacentElement in type.AdjacentElements.Values.OrderByDescending(o => o.Name))
                    {
                        var adjNode = new TreeGridNode();
                        adjNode.Cells[0].Value = string.Format("Adjacent: {0}", adjacentElement.Name);
                        adjNode.Cells[exportColumn.Index].Value = adjacentElement.Export;
                        adjNode.Tag = adjacentElement;
                        typeNode.Nodes.Add(adjNode);
                        if (adjacentElement.Export) if (typeNode.DataGridView != null) typeNode.Expand();
                    }
                }
            }
        }

        /// <summary>
        /// Space in the tree column toggles the current row between expanded and collapsed.
        /// </summary>
        private void treeGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && treeGridView1.CurrentCell.ColumnIndex == 0)
                ExpandCollapseGridNode(treeGridView1.CurrentRow.RowIndex, false);
        }

        /// <summary>
        /// The grid uses EditMode.EditProgrammatically, so checkboxes do not change on their own
        /// and this handler sets the new values. A null value counts as unchecked: !null is null,
        /// and null ?? true gives true.
        /// </summary>
        private void treeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            TreeGridNode node = treeGridView1.Rows[e.RowIndex] as TreeGridNode;
            if (node != null)
            {
                if (e.ColumnIndex == exportColumn.Index)
                {
                    var hoo = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (hoo != null)
                    {
                        var isChecked = (bool?)hoo.Value;
                        // Export toggles are not recursive. Checking a type leaves its materials
                        // alone, while unchecking it also unchecks them (see
                        // ToggleNodesExportSelection).
                        ToggleNodesExportSelection(node, !isChecked ?? true, false);
                    }
                }
                else if (e.ColumnIndex == groupingActiveColumn.Index)
                {
                    DataGridViewCheckBoxCell check = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                    if (check != null)
                    {
                        var isChecked = (bool?)check.Value;
                        // Grouping toggles are recursive. A category passes its value down to its
                        // types, and unchecking a type also unchecks its category.
                        ToggleNodesGroupSelection(node, !isChecked ?? true, true);
                    }
                }
                else if (e.ColumnIndex == groupingBtnColumn.Index)
                {
                    // Only object-type rows that received a button cell open the grouping dialog.
                    // The dialog works on the ExportObjectType itself, so on acceptance the row is
                    // refreshed from type.Grouping and type.ParameterGroupings. The using block
                    // disposes the dialog after Close.
                    if (node.Cells[groupingBtnColumn.Index] is DataGridViewButtonCell && node.Tag is ExportObjectType type)
                    {
                        using (var groupingConfiguration = new Grouping.GroupingConfiguration(type))
                        {
                            if (groupingConfiguration.ShowDialog() == true)
                            {
                                if (node.Cells[groupingActiveColumn.Index] is DataGridViewCheckBoxCell groupCheck)
                                    groupCheck.Value = type.Grouping;
                                if (node.Cells[groupedByColumn.Index] is DataGridViewTextBoxCell txtCell)
                                {
                                    txtCell.Value = "[" + string.Join(";", type.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                                    txtCell.Style.BackColor = System.Drawing.Color.White;
                                }
                            }
                            groupingConfiguration.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expand or collapse a node in the grid
        /// </summary>
        /// <param name="rowIndex">The index of the row the clicked cell belongs to</param>
        /// <param name="expandOnly">Force only expanding</param>
        private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly)
        {
            // Searches from the top-level nodes for the node whose RowIndex matches, and returns
            // true once one has been expanded or collapsed.
            return ExpandCollapseGridNode(treeGridView1.Nodes, rowIndex, expandOnly);
        }

        /// <summary>
        /// Depth-first search over the whole subtree, including children of collapsed nodes. When
        /// expandOnly is true the matched node is always expanded; otherwise its state is flipped.
        /// The search stops at the first match.
        /// </summary>
        private bool ExpandCollapseGridNode(TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
        {
            for (var i = 0; i < nodes.Count; i++)
            {
                TreeGridNode node = nodes[i];
                if (node.RowIndex == rowIndex)
                {
                    if (expandOnly || !node.IsExpanded)
                        node.Expand();
                    else
                        node.Collapse();
                    return true;
                }
                var found = ExpandCollapseGridNode(node.Nodes, rowIndex, expandOnly);
                if (found) return true;
            }
            return false;
        }

        /// <summary>
        /// Copies each row's checkbox into the object in its Tag. The (bool) casts rely on
        /// PopulateFormFromConfig having given every export cell, and every object-type grouping
        /// cell, a bool value. The category grouping cell is never written back; category export is
        /// copied like any other row. Grouping settings already added to ParameterGroupings by the
        /// handlers are not touched here.
        /// </summary>
        internal void UpdateConfigurationFromForm(ExportConfiguration.ExportConfiguration _config)
        {
            _config.ExportAllCategories = false;
            var rows = GetAllGridRows();
            foreach (DataGridViewRow row in rows)
            {
                var o = row.Tag;

                var cat = o as ExportCategory;
                if (cat != null)
                {
                    cat.Export = (bool)row.Cells[exportColumn.Index].Value;
                }

                var objType = o as ExportObjectType;
                if (objType != null)
                {
                    objType.Export = (bool)row.Cells[exportColumn.Index].Value;
                    var grouping = (bool)row.Cells[groupingActiveColumn.Index].Value;
                    // When a type's grouping actually changes and the configuration was set to
                    // update a Sigma file, the file name is cleared and updating is switched off.
                    if (objType.Grouping != grouping)
                    {
                        objType.Grouping = grouping;
                        if (_config.UpdateSigmaFile)
                        {
                            _config.SigmaFileName = string.Empty;
                            _config.UpdateSigmaFile = false;
                        }
                    }
                }

                var material = o as ExportMaterial;
                if (material != null)
                {
                    material.Export = (bool)row.Cells[exportColumn.Index].Value;
                }

                var adjElement = o as ExportAdjacentElement;
                if (adjElement != null)
                {
                    adjElement.Export = (bool)row.Cells[exportColumn.Index].Value;
                }
            }
        }

        private void treeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the button of a text-button cell only on object-type and material rows.
        /// </summary>
        private void treeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = treeGridView1.Rows[e.RowIndex];
            DataGridViewTextButtonCell cell = row.Cells[e.ColumnIndex] as DataGridViewTextButtonCell;
            if (cell != null)
                cell.ShowButton = row.Tag is ExportObjectType || row.Tag is ExportMaterial;
        }

        /// <summary>
        /// DialogResult is set only when validation passes, so on failure the form stays open with
        /// the user's choices intact.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (VerifyFormData())
                DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Any row counts, whether category, type, material or adjacent element, as long as its
        /// export cell holds true. The loop stops at the first one found.
        /// </summary>
        private bool VerifyFormData()
        {
            var hasExport = false;
            var rows = GetAllGridRows();
            foreach (DataGridViewRow row in rows)
            {
                if (row.Cells[exportColumn.Index].Value != null && (bool)row.Cells[exportColumn.Index].Value)
                {
                    hasExport = true;
                    break;
                }
            }

            if (!hasExport)
            {
                MessageBox.Show("Please select at least one category to export.", "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return hasExport;
        }

        private void btnFilter_Click(object sender, EventArgs e)
        {
            Search(txtFilter.Text);
        }

        /// <summary>
        /// Expand a node and all of its ancestors, starting from the top
        /// </summary>
        /// <param name="node"></param>
        private void ExpandNodeRecursivelyFromTop(TreeGridNode node)
        {
            // Recurses up to the root first, so expansion runs from the top ancestor down to this
            // node.
            if (node == null) return;
            ExpandNodeRecursivelyFromTop(node.Parent);
            node.Expand();
        }

        /// <summary>
        /// An invalid pattern makes the Regex constructor throw ArgumentException, and the search
        /// then returns without changing any row. The match ignores case.
        /// </summary>
        private void Search(string searchFor)
        {
            Regex regEx;
            try
            {
                regEx = new Regex(searchFor, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }
            catch (ArgumentException)
            {
                return;
            }

            var rows = GetAllGridRows();

            //hide the rows that don't match; show matching rows together with their ancestors
            foreach (var row in rows)
            {
                // A missing cell value is matched as an empty string.
                var val = row.Cells[treeColumn.Index].Value == null ? "" : (string)row.Cells[treeColumn.Index].Value ?? "";

                // Rows come parent-first, so a parent hidden here for not matching is shown again
                // later when one of its descendants matches. For example, filtering on "oak" hides
                // "Category: Doors" and then shows it again for its child "Material: Oak".
                if (!regEx.IsMatch(val))
                {
                    row.Visible = false;
                }
                else
                {
                    var tempRow = row;
                    while (tempRow != null)
                    {
                        tempRow.Visible = true;
                        // An empty pattern matches every row, which makes all rows visible again
                        // without expanding anything.
                        if (!String.IsNullOrEmpty(searchFor))
                            ExpandNodeRecursivelyFromTop(tempRow);
                        tempRow = tempRow.Parent;
                    }
                }
            }
        }

        /// <summary>
        /// Returns every node in pre-order (each parent before its children), including collapsed
        /// and hidden nodes.
        /// </summary>
        private List<TreeGridNode> GetAllGridRows()
        {
            var rows = new List<TreeGridNode>();
            GetAllGridRowsRecursively(rows, treeGridView1.Nodes);
            return rows;
        }

        private void GetAllGridRowsRecursively(List<TreeGridNode> rows, TreeGridNodeCollection nodes)
        {
            foreach (var node in nodes)
            {
                rows.Add(node);
                GetAllGridRowsRecursively(rows, node.Nodes);
            }
        }

        /// <summary>
        /// Makes every direct child visible when a node expands, which undoes any hiding left by an
        /// earlier search for those rows.
        /// </summary>
        private void treeGridView1_NodeExpanding(object sender, ExpandingEventArgs e)
        {
            foreach (TreeGridNode node in e.Node.Nodes)
            {
                node.Visible = true;
            }
        }

        private void txtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same search as the filter button. Handled stops further handling of
            // the key.
            if (e.KeyCode == Keys.Return)
            {
                Search(txtFilter.Text);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Marks every object type for export, opening a collapsed category first. Categories,
        /// materials and adjacent elements keep their values.
        /// </summary>
        private void menuSelectAllObjectTypes_Click(object sender, EventArgs e)
        {
            var rows = GetAllGridRows();
            foreach (var row in rows)
            {
                var tag = row.Tag;
                if (tag is ExportObjectType)
                {
                    var check = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (check != null)
                    {
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded) row.Parent.Expand();
                        check.Value = true;
                    }
                }
            }
        }

        private void btnTools_Click(object sender, EventArgs e)
        {
            this.contextMenuTools.Show(this.btnTools, 0, this.btnTools.Height);
        }

        /// <summary>
        /// Same as selecting all object types, but materials are also marked. Adjacent elements are
        /// still left as they are.
        /// </summary>
        private void menuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
        {
            var rows = GetAllGridRows();
            foreach (var row in rows)
            {
                var tag = row.Tag;
                if (tag is ExportObjectType || tag is ExportMaterial)
                {
                    var check = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (check != null)
                    {
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded) row.Parent.Expand();
                        check.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the category of the current row. The non-recursive toggle checks the category
        /// and its direct object types, but not their materials.
        /// </summary>
        private void categoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var parent = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(parent, true, false);
        }

        /// <summary>
        /// With recurse true, the category, all its types and their materials end up checked. The
        /// types and materials are set by the first assignment inside each recursive call, not by
        /// the inner loop.
        /// </summary>
        private void categoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var parent = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(parent, true, true);
        }

        /// <summary>
        /// Sets the node's own export cell, then visits only object-type and material children;
        /// adjacent elements are never changed from here. The inner assignment runs only for
        /// non-recursive type children or when unchecking. Checking a type therefore leaves its
        /// materials as they are, while unchecking it clears them.
        /// </summary>
        private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            var hoo = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
            var element = node.Tag;

            if (hoo != null)
            {
                hoo.Value = checkValue;
            }

            foreach (TreeGridNode subNode in node.Nodes)
            {
                element = subNode.Tag;
                if (element is ExportObjectType || element is ExportMaterial)
                {
                    hoo = subNode.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (hoo != null)
                    {
                        // A collapsed parent that is attached to the grid is opened before its
                        // child is changed.
                        if (subNode.Parent != null && subNode.Parent.DataGridView != null && !subNode.Parent.IsExpanded) subNode.Parent.Expand();
                        if ((!recurse && element is ExportObjectType) || !checkValue)
                        {
                            hoo.Value = checkValue;
                        }
                    }
                    if (recurse)
                        ToggleNodesExportSelection(subNode, checkValue, recurse);
                }
            }
        }

        /// <summary>
        /// Material and adjacent rows have no grouping and are ignored. Turning grouping on for a
        /// type with no groupings adds a "Type Name" grouping with a "*" value list, if that
        /// parameter is available. This change is made to the type at once.
        /// </summary>
        private void ToggleNodesGroupSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            var element = node.Tag;
            if (element is ExportMaterial || element is ExportAdjacentElement) return;

            DataGridViewCheckBoxCell check = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
            if (check != null)
            {
                check.Value = checkValue;
            }
            var objectType = node.Tag as ExportObjectType;
            if (objectType != null)
            {
                var txtCell = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                if ((bool)check.Value)
                {
                    var hasParameterGroupings = objectType.ParameterGroupings.Any();
                    if (hasParameterGroupings)
                    {
                        txtCell.Value = "[" + string.Join(";", objectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                    }
                    else
                    {
                        var parameter = objectType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                        if (parameter != null)
                        {
                            objectType.ParameterGroupings.Add((parameter, new List<string>() { "*" }));
                            txtCell.Value = "[" + parameter.Definition.Name + "]";
                        }
                    }
                    txtCell.Style.BackColor = System.Drawing.Color.White;
                }
                else
                {
                    txtCell.Value = "";
                    txtCell.Style.BackColor = System.Drawing.SystemColors.Control;
                }
            }

            // Unchecking a type also unchecks its category's box without recursing further.
            // Checking a type never re-checks its category, even when all its types then group.
            if (!recurse) return;

            if (element is ExportObjectType)
            {
                if (!checkValue)
                {
                    ToggleNodesGroupSelection(node.Parent, checkValue, false);
                }
            }
            else
            {
                // Applies the same on/off and grouped-by text logic to each object-type child of a
                // category.
                foreach (TreeGridNode subNode in node.Nodes)
                {
                    element = subNode.Tag;
                    if (element is ExportObjectType type)
                    {
                        check = subNode.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                        if (check != null)
                        {
                            if (subNode.Parent != null && subNode.Parent.DataGridView != null && !subNode.Parent.IsExpanded) subNode.Parent.Expand();
                            check.Value = checkValue;
                            var txtCell = subNode.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                            if ((bool)check.Value)
                            {
                                var hasParameterGroupings = type.ParameterGroupings.Any();
                                if (hasParameterGroupings)
                                {
                                    txtCell.Value = "[" + string.Join(";", type.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                                }
                                else
                                {
                                    var parameter = type.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                                    if (parameter != null)
                                    {
                                        type.ParameterGroupings.Add((parameter, new List<string>() { "*" }));
                                        txtCell.Value = "[" + parameter.Definition.Name + "]";
                                    }
                                }
                                txtCell.Style.BackColor = System.Drawing.Color.White;
                            }
                            else
                            {
                                txtCell.Value = "";
                                txtCell.Style.BackColor = System.Drawing.SystemColors.Control;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up through Parent until it reaches the row tagged with an ExportCategory; a
        /// category row is returned unchanged.
        /// </summary>
        private TreeGridNode FindCategoryNode(TreeGridNode node)
        {
            var tag = node.Tag;
            while (!(tag is ExportCategory))
            {
                node = node.Parent;
                tag = node.Tag;
            }
            return node;
        }

        /// <summary>
        /// Clears the export checkbox on every row, including categories and adjacent elements.
        /// </summary>
        private void menuDeselectAll_Click(object sender, EventArgs e)
        {
            var rows = GetAllGridRows();
            foreach (DataGridViewRow row in rows)
            {
                var check = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (check != null)
                    check.Value = false;
            }
        }

        /// <summary>
        /// Turns grouping on for every object type, adding the "Type Name" default where a type has
        /// no groupings yet. Category grouping checkboxes are not updated.
        /// </summary>
        private void menuGroupAllOnObjectTypeName_Click(object sender, EventArgs e)
        {
            var rows = GetAllGridRows();
            foreach (var row in rows)
            {
                var tag = row.Tag;
                if (tag is ExportObjectType)
                {
                    if (row.Cells[groupingActiveColumn.Index] is DataGridViewCheckBoxCell check)
                    {
                        check.Value = true;
                        var txtCell = row.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                        var type = tag as ExportObjectType;
                        var hasParameterGroupings = type.ParameterGroupings.Any();
                        if (hasParameterGroupings)
                        {
                            txtCell.Value = "[" + string.Join(";", type.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                        }
                        else
                        {
                            var parameter = type.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                            if (parameter != null)
                            {
                                type.ParameterGroupings.Add((parameter, new List<string>() { "*" }));
                                txtCell.Value = "[" + parameter.Definition.Name + "]";
                            }
                        }
                        txtCell.Style.BackColor = System.Drawing.Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Unchecks grouping and greys the grouped-by cell on every type. The displayed text and
        /// the type's ParameterGroupings are kept, and category checkboxes are left alone.
        /// </summary>
        private void menuGroupNone_Click(object sender, EventArgs e)
        {
            var rows = GetAllGridRows();
            foreach (var row in rows)
            {
                var tag = row.Tag;
                if (tag is ExportObjectType)
                {
                    if (row.Cells[groupingActiveColumn.Index] is DataGridViewCheckBoxCell check)
                    {
                        check.Value = false;
                        if (tag is ExportObjectType type)
                        {
                            var txtCell = row.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                            txtCell.Style.BackColor = System.Drawing.SystemColors.Control;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands only the top-level category rows.
        /// </summary>
        private void objectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, false);
        }

        /// <summary>
        /// Expands every level down to the leaves.
        /// </summary>
        private void objectTypesMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, true);
        }

        private void objectTypesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, false);
        }

        private void objectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, true);
        }

        /// <summary>
        /// Children are collapsed before their parent when recursive is set.
        /// </summary>
        private void Collapse(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                if (recursive && node.HasChildren) Collapse(node.Nodes, true);
                node.Collapse();
            }
        }

        /// <summary>
        /// Each node is expanded before its children, the same top-down order that
        /// ExpandNodeRecursivelyFromTop uses.
        /// </summary>
        private void Expand(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                node.Expand();
                if (recursive && node.HasChildren) Expand(node.Nodes, true);
            }
        }
    }
}
