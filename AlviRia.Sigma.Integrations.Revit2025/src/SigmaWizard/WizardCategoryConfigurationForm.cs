/*
 * Shows a tree grid of an export configuration with categories, object types under them, and
 * materials and adjacent elements under each type, where the user ticks what to export and which
 * object types to group. PopulateFormFromConfig builds the rows and stores each configuration
 * object in its row's Tag. The click handlers and Tools menu items change only cell values, except
 * for grouping, which may also add a "Type Name" entry to an object type's ParameterGroupings
 * straight away. UpdateConfigurationFromForm copies the ticks back onto the tagged objects, so the
 * caller should call it after the dialog closes with OK. The filter hides rows whose first-column
 * text does not match a regular expression.
 */
using AlviRia.Sigma.Integrations.Revit2025.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2025.Grouping;
using ExpandableGridView;
using System;
using System.Windows.Forms;
using static AlviRia.Sigma.Utilities.SigmaConstants;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
namespace AlviRia.Sigma.Integrations.Revit2025.SigmaWizard;
public partial class WizardCategoryConfigurationForm : Form
{
    public WizardCategoryConfigurationForm(ExportConfiguration.ExportConfiguration config, IExportConfigurationData exportConfigurationData)
    {
        // Runs before the null checks, so the controls exist even when construction then throws.
        InitializeComponent();

        if (config == null)
        {
            throw new ArgumentNullException(nameof(config));
        }
        if (exportConfigurationData == null)
        {
            throw new ArgumentNullException(nameof(exportConfigurationData));
        }

        PopulateFormFromConfig(config);
    }

    private void PopulateFormFromConfig(ExportConfiguration.ExportConfiguration config)
    {
        if (config == null)
        {
            return;
        }

        // Rebuilds from scratch, so calling this again does not leave duplicate rows.
        treeGridView1.Rows.Clear();

        // Categories are taken in descending name order but each is inserted at index 0, so they
        // end up ascending. For example, with "Walls" and "Doors", Walls is inserted first and
        // Doors is then inserted above it.
        foreach (ExportCategory category in config.Categories.Values.OrderByDescending(cat => cat.Name))
        {
            // Reset on every pass, so each category always goes to the top.
            var rowIndex = 0;

            TreeGridNode categoryRow = new TreeGridNode();
            treeGridView1.Nodes.Insert(rowIndex, categoryRow);
            rowIndex++;

            categoryRow.Cells[0].Value = $"Category: {category.Name}";
            categoryRow.Cells[exportColumn.Index].Value = category.Export;
            // The Group column holds text box cells by default, so a checkbox cell is swapped in
            // here. It starts ticked only when every object type in the category is grouped. A
            // category with no object types gets true, because All is true on an empty set.
            categoryRow.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell() { ValueType = typeof(bool), Value = category.ObjectTypes.All(t => t.Value.Grouping) };
            categoryRow.Tag = category;
            categoryRow.DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;

            foreach (var objectType in category.ObjectTypes.Values.OrderBy(o => o.Name))
            {
                // Only affects the label text; whether the label is shown at all depends on
                // AvailableGroupingParameters below.
                var hasParameterGroupings = objectType.ParameterGroupings.Any();

                TreeGridNode objectTypeRow = new TreeGridNode();
                categoryRow.Nodes.Add(objectTypeRow);

                objectTypeRow.Cells[0].Value = $"Type: {objectType.Name}";
                objectTypeRow.Cells[exportColumn.Index].Value = objectType.Export;
                objectTypeRow.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell() { ValueType = typeof(bool), Value = objectType.Grouping };

                // The "..." button and the "Grouped by" text appear only for types that have
                // parameters to group by. Other rows keep a plain text cell in those columns.
                if (objectType.AvailableGroupingParameters.Any())
                {
                    objectTypeRow.Cells[groupingBtnColumn.Index].ValueType = typeof(DataGridViewButtonCell);
                    objectTypeRow.Cells[groupingBtnColumn.Index] = new DataGridViewButtonCell()
                    {
                        Value = "..."
                    };

                    objectTypeRow.Cells[groupedByColumn.Index].Value = hasParameterGroupings
                        ? "[" + String.Join(";", objectType.ParameterGroupings.Select(pair => pair.Parameter.Definition.Name)) + "]"
                        : "";

                    // A grayed label marks a grouping that is configured but switched off.
                    if (!objectType.Grouping)
                    {
                        objectTypeRow.Cells[groupedByColumn.Index].Style.BackColor = System.Drawing.SystemColors.Control;
                    }
                }

                // Tags are what UpdateConfigurationFromForm and the menu handlers switch on to
                // tell the row kinds apart.
                objectTypeRow.Tag = objectType;

                // Expand is called only on nodes that already belong to the grid. A category that
                // has at least one exported type starts expanded.
                if (objectType.Export && categoryRow.DataGridView != null)
                {
                    categoryRow.Expand();
                }

                // Materials are appended in descending name order. They are added after the type
                // is attached to its category, so Expand can apply to the type row.
                foreach (var material in objectType.Materials.Values.OrderByDescending(o => o.Name))
                {
                    TreeGridNode materialRow = new TreeGridNode();
                    objectTypeRow.Nodes.Add(materialRow);

                    materialRow.Cells[0].Value = $"Material: {material.Name}";
                    materialRow.Cells[exportColumn.Index].Value = material.Export;
                    materialRow.Tag = material;

                    if (material.Export && objectTypeRow.DataGridView != null)
                    {
                        objectTypeRow.Expand();
                    }
                }

                // Adjacent elements are added after the materials, in descending name order. Any
                // exported one also opens its type row.
                foreach (var adjacentElementType in objectType.AdjacentElements.Values.OrderByDescending(o => o.Name))
                {
                    TreeGridNode adjacentRow = new TreeGridNode();
                    adjacentRow.Cells[0].Value = $"Adjacent: {adjacentElementType.Name}";
                    adjacentRow.Cells[exportColumn.Index].Value = adjacentElementType.Export;
                    adjacentRow.Tag = adjacentElementType;
                    objectTypeRow.Nodes.Add(adjacentRow);

                    if (adjacentElementType.Export && objectTypeRow.DataGridView != null)
                    {
                        objectTypeRow.Expand();
                    }
                }
            }
        }
    }

    private void TreeGridView1_KeyDown(object sender, KeyEventArgs e)
    {
        // Space in the tree column toggles the current row between expanded and collapsed.
        if (e.KeyCode == Keys.Space && treeGridView1.CurrentCell.ColumnIndex == 0)
        {
            ExpandCollapseGridNode(treeGridView1.CurrentRow.RowIndex, false);
        }
    }

    private void TreeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        // Only tree nodes are handled. The row kind is told apart later through its Tag.
        if (treeGridView1.Rows[e.RowIndex] is TreeGridNode row)
        {

            if (e.ColumnIndex == exportColumn.Index)
            {
                DataGridViewCheckBoxCell cb = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (cb != null)
                {
                    // The edit mode is programmatic, so the box is not flipped by the grid. The
                    // new state is the opposite of the stored value, and a null value counts as
                    // unticked. Without recursion, ticking a category ticks its object types but
                    // not their materials, while unticking clears both.
                    ToggleNodesExportSelection(row, (bool?)cb.Value == true ? false : true, false);
                }
            }
            else if (e.ColumnIndex == groupingActiveColumn.Index)
            {
                DataGridViewCheckBoxCell groupingCell = row.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;

                if (groupingCell != null)
                {
                    // Grouping toggles recurse: a category passes the new state to its object
                    // types, and unticking a type also unticks its category.
                    ToggleNodesGroupSelection(row, (bool?)groupingCell.Value == true ? false : true, true);
                }
            }
            else if (e.ColumnIndex == groupingBtnColumn.Index && row.Cells[groupingBtnColumn.Index] is DataGridViewButtonCell btn)
            {
                var objectType = row.Tag as ExportObjectType;
                if (objectType != null)
                {
                    // The dialog edits objectType directly. GetValueOrDefault treats a null result
                    // the same as false, so the row is refreshed only on a true result.
                    using (var form = new GroupingConfiguration(objectType))
                    {
                        if (form.ShowDialog().GetValueOrDefault())
                        {
                            // Update the grouping checkbox and associated label
                            var groupCheckbox = row.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                            if (groupCheckbox != null)
                            {
                                groupCheckbox.Value = objectType.Grouping;
                            }
                            var nameGroupLabel = row.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                            if (nameGroupLabel != null)
                            {
                                // The label is rebuilt from the current ParameterGroupings and
                                // turned white, whatever the value of Grouping is.
                                nameGroupLabel.Value = "[" + String.Join(";", objectType.ParameterGroupings.Select(pair => pair.Parameter.Definition.Name)) + "]";
                                nameGroupLabel.Style.BackColor = System.Drawing.Color.White;
                            }
                        }

                        form.Close();
                    }
                }
            }
        }
    }

    private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly)
    {
        // Searches every level, starting from the top-level nodes.
        return ExpandCollapseGridNode(this.treeGridView1.Nodes, rowIndex, expandOnly);
    }

    /// <summary>
    /// Expand/Collapse the node in the grid based on if a child node of the row index was found.
    /// Return true if the node was found and expanded/collapsed
    /// </summary>
    /// <param name="nodes">The nodes to search</param>
    /// <param name="rowIndex">The row index of the node to find</param>
    private bool ExpandCollapseGridNode(TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
    {
        // Depth-first: each node is checked before its children, and the search stops at the first
        // RowIndex match. With expandOnly set, a match is always expanded and never collapsed.
        foreach (TreeGridNode node in nodes)
        {
            if (node.RowIndex == rowIndex)
            {
                if (expandOnly || !node.IsExpanded)
                {
                    node.Expand();
                }
                else
                {
                    node.Collapse();
                }

                return true;
            }
            else if (ExpandCollapseGridNode(node.Nodes, rowIndex, expandOnly))
            {
                return true;
            }
        }

        return false;
    }

    internal void UpdateConfigurationFromForm(ExportConfiguration.ExportConfiguration _config)
    {
        // Once this form has been applied, the configuration relies on the per-category Export
        // flags written below.
        _config.ExportAllCategories = false;

        // Visits every tree node, including rows hidden by the filter or inside collapsed parents,
        // so none of the edits are lost. Each export cell is cast straight to bool, which relies
        // on PopulateFormFromConfig having put a bool in every row.
        foreach (DataGridViewRow row in GetAllGridRows())
        {
            var dataObj = row.Tag;

            if (dataObj is ExportConfiguration.ExportCategory category)
            {
                // The category's Group checkbox is not read back. Grouping is stored only on
                // object types.
                category.Export = (bool)row.Cells[exportColumn.Index].Value;
            }
            else if (dataObj is ExportConfiguration.ExportObjectType objectType)
            {
                objectType.Export = (bool)row.Cells[exportColumn.Index].Value;

                var newGrouping = (bool)row.Cells[groupingActiveColumn.Index].Value;
                // Only a real change to grouping clears SigmaFileName and UpdateSigmaFile.
                // Parameter groupings were already changed on the object by the toggle handlers
                // and the grouping dialog.
                if (objectType.Grouping != newGrouping)
                {
                    objectType.Grouping = newGrouping;

                    if (_config.UpdateSigmaFile)
                    {
                        _config.SigmaFileName = string.Empty;
                        _config.UpdateSigmaFile = false;
                    }
                }
            }
            else if (dataObj is ExportConfiguration.ExportMaterial materialType)
            {
                materialType.Export = (bool)row.Cells[exportColumn.Index].Value;
            }
            else if (dataObj is ExportConfiguration.ExportAdjacentElement adjElemType)
            {
                adjElemType.Export = (bool)row.Cells[exportColumn.Index].Value;
            }
        }
    }

    private void TreeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e)
    {
    }

    private void TreeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
    {
        var row = treeGridView1.Rows[e.RowIndex];

        // The button is shown only on object type and material rows. Category and adjacent-element
        // rows never show it.
        if (row.Cells[e.ColumnIndex] is DataGridViewTextButtonCell textBtnColumn)
        {
            textBtnColumn.ShowButton = (row.Tag is ExportConfiguration.ExportObjectType ||
                row.Tag is ExportConfiguration.ExportMaterial);
        }
    }

    private void BtnOK_Click(object sender, EventArgs e)
    {
        // DialogResult is left unset when the check fails, so the dialog stays open for the user
        // to correct it.
        if (this.VerifyFormData())
        {
            DialogResult = DialogResult.OK;
        }
    }

    private bool VerifyFormData()
    {
        bool anyExportx = false;

        // A single ticked row of any kind passes, including a lone material or adjacent element.
        // Rows with a null export value are skipped.
        foreach (DataGridViewRow row in GetAllGridRows())
        {
            if (row.Cells[exportColumn.Index].Value != null && (bool)row.Cells[exportColumn.Index].Value)
            {
                anyExportx = true;
                break;
            }
        }

        if (!anyExportx)
        {
            MessageBox.Show("Please select at least one category to export.", "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        return true;
    }

    private void BtnFilter_Click(object sender, EventArgs e)
    {
        Search(this.txtFilter.Text);
    }

    private void ExpandNodeRecursivelyFromTop(TreeGridNode node)
    {
        if (node == null) return;
        // Recurses up to the top first, so each node is expanded after its parent.
        ExpandNodeRecursivelyFromTop(node.Parent);
        node.Expand();
    }

    private void Search(String searchFor)
    {
        Regex regex;
        try
        {
            // Matching ignores case and runs against the whole first-column text, prefix included.
            // For example, "type:" matches every object type row. An invalid pattern leaves the
            // grid as it is.
            regex = new Regex(searchFor, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }
        catch (ArgumentException)
        {
            return;
        }

        // The list is in preorder, so a parent is tested before its children. A category hidden
        // because it did not match is shown again when a later child matches. For example, "basic"
        // hides "Category: Walls" and then shows it again for "Type: Basic Wall".
        foreach (TreeGridNode row in GetAllGridRows())
        {
            String rowString = (row.Cells[treeColumn.Index].Value == null) ? "" : (String)row.Cells[treeColumn.Index].Value;
            if (!regex.IsMatch(rowString))
            {
                row.Visible = false;
            }
            else
            {
                //Make all parent nodes visible
                for (TreeGridNode parent = row; parent != null; parent = parent.Parent)
                {
                    parent.Visible = true;

                    // An empty filter matches every row, so all rows become visible again but none
                    // are expanded.
                    if (!String.IsNullOrEmpty(searchFor))
                    {
                        ExpandNodeRecursivelyFromTop(parent);
                    }
                }
            }
        }
    }

    private List<TreeGridNode> GetAllGridRows()
    {
        List<TreeGridNode> lstRows = new List<TreeGridNode>();
        // Walks the Nodes collections rather than grid Rows, so children of collapsed nodes are
        // included. The order is preorder: a parent comes before its children.
        GetAllGridRowsRecursively(lstRows, treeGridView1.Nodes);
        return lstRows;
    }

    private void GetAllGridRowsRecursively(List<TreeGridNode> rows, TreeGridNodeCollection nodes)
    {
        foreach (TreeGridNode node in nodes)
        {
            rows.Add(node);
            GetAllGridRowsRecursively(rows, node.Nodes);
        }
    }

    private void TreeGridView1_NodeExpanding(object sender, ExpandingEventArgs e)
    {
        // Expanding a node shows all its direct children, including those hidden by the filter.
        foreach (TreeGridNode node in e.Node.Nodes)
        {
            node.Visible = true;
        }
    }

    private void TxtFilter_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode.Equals(Keys.Enter))
        {
            Search(this.txtFilter.Text);
            // Marks the key as handled, so Enter does nothing else in the text box.
            e.Handled = true;
        }
    }

    private void MenuSelectAllObjectTypes_Click(object sender, EventArgs e)
    {
        foreach (TreeGridNode row in GetAllGridRows())
        {
            // Only object type rows are ticked. Category, material and adjacent rows keep their
            // values.
            if (row.Tag is ExportObjectType objectType)
            {
                var cell = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (cell != null)
                {
                    // A collapsed category is expanded before its type's box is ticked.
                    if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                    {
                        row.Parent.Expand();
                    }

                    cell.Value = true;
                }
            }
        }
    }

    private void BtnTools_Click(object sender, EventArgs e)
    {
        contextMenuTools.Show(btnTools, 0, btnTools.Height);
    }

    private void MenuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
    {
        foreach (TreeGridNode row in GetAllGridRows())
        {
            var dataObj = row.Tag;
            // Ticks object types and materials but leaves categories and adjacent elements alone.
            if (dataObj is ExportObjectType objectType || dataObj is ExportMaterial material)
            {
                var cell = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (cell != null)
                {
                    if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                    {
                        row.Parent.Expand();
                    }

                    cell.Value = true;
                }
            }
        }
    }

    private void CategoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Works on the category above whatever row is current, so this can be used from any row
        // inside it.
        var categoryNode = FindCategoryNode(treeGridView1.CurrentRow);
        this.ToggleNodesExportSelection(categoryNode, true, false);
    }

    private void CategoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        var categoryNode = FindCategoryNode(treeGridView1.CurrentRow);
        // Recursion with true ticks the category, then each type ticks itself in its own call, and
        // then each of its materials does the same.
        this.ToggleNodesExportSelection(categoryNode, true, true);
    }

    /// <summary>
    /// Sets the node's own box, then walks only its object type and material children; adjacent
    /// children are skipped. A child's box is set here only when unticking, or when ticking without
    /// recursion and the child is an object type. Otherwise the recursive call sets the child's box
    /// itself.
    /// </summary>
    private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse)
    {
        var cell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
        if (cell != null)
        {
            cell.Value = checkValue;
        }

        foreach (TreeGridNode child in node.Nodes)
        {
            var nodeTag = child.Tag;
            if (nodeTag is ExportObjectType || nodeTag is ExportMaterial)
            {
                cell = child.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (cell != null)
                {
                    if (child.Parent != null && child.Parent.DataGridView != null && !child.Parent.IsExpanded)
                    {
                        child.Parent.Expand();
                    }

                    // Tracing an object type row: ticking without recursion leaves its materials
                    // unticked, while unticking clears them.
                    if ((!recurse && (nodeTag is ExportObjectType)) || !checkValue)
                    {
                        cell.Value = checkValue;
                    }
                }

                if (recurse)
                {
                    ToggleNodesExportSelection(child, checkValue, recurse);
                }
            }
        }
    }

    private void ToggleNodesGroupSelection(TreeGridNode node, bool checkValue, bool recurse)
    {
        var nodeTag = node.Tag;

        // only allow grouping/degrouping category and object type nodes
        if (nodeTag is ExportMaterial || nodeTag is ExportAdjacentElement)
        {
            return;
        }
        var cell = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
        if (cell != null)
        {
            cell.Value = checkValue;
        }

        // For an object type, the label follows the new state. Turning grouping on with no
        // groupings adds "Type Name" with the value list { "*" }, when that parameter is
        // available. Otherwise the label is left as it was.
        if (node.Tag is ExportObjectType OBJtag)
        {
            var nameGroupLabel = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
            if ((bool)cell.Value)
            {
                if (OBJtag.ParameterGroupings.Any())
                {
                    nameGroupLabel.Value = "[" + String.Join(";", OBJtag.ParameterGroupings.Select(pair => pair.Parameter.Definition.Name)) + "]";
                }
                else
                {
                    var typeNameParam = OBJtag.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                    if (typeNameParam != null)
                    {
                        OBJtag.ParameterGroupings.Add((typeNameParam, new List<string> { "*" }));
                        nameGroupLabel.Value = "[" + typeNameParam.Definition.Name + "]";
                    }
                }
                nameGroupLabel.Style.BackColor = System.Drawing.Color.White;
            }
            else
            {
                nameGroupLabel.Value = "";
                nameGroupLabel.Style.BackColor = System.Drawing.SystemColors.Control;
            }
        }

        // A non-recursive call changes only this node. This is how the category is unticked below
        // without going back down to its children.
        if (!recurse)
        {
            //no recursion required
            return;
        }

        if (nodeTag is ExportObjectType)
        {
            // If we have deselected an objectType node, automatically deselect its parent
            if (!checkValue)
            {
                ToggleNodesGroupSelection(node.Parent, checkValue, false);
            }
        }
        else
        {
            // Find and toggle any child object type nodes
            foreach (TreeGridNode child in node.Nodes)
            {
                nodeTag = child.Tag;
                var objectType = nodeTag as ExportObjectType;
                if (objectType != null)
                {
                    cell = child.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                    if (cell != null)
                    {
                        if (child.Parent != null && child.Parent.DataGridView != null && !child.Parent.IsExpanded)
                        {
                            child.Parent.Expand();
                        }

                        cell.Value = checkValue;
                        var nameGroupLabel = child.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                        if ((bool)cell.Value)
                        {
                            if (objectType.ParameterGroupings.Any())
                            {
                                nameGroupLabel.Value = "[" + String.Join(";", objectType.ParameterGroupings.Select(pair => pair.Parameter.Definition.Name)) + "]";
                            }
                            else
                            {
                                var typeNameParam = objectType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                                if (typeNameParam != null)
                                {
                                    objectType.ParameterGroupings.Add((typeNameParam, new List<string> { "*" }));
                                    nameGroupLabel.Value = "[" + typeNameParam.Definition.Name + "]";
                                }
                            }
                            nameGroupLabel.Style.BackColor = System.Drawing.Color.White;
                        }
                        else
                        {
                            nameGroupLabel.Value = "";
                            nameGroupLabel.Style.BackColor = System.Drawing.SystemColors.Control;
                        }
                    }
                }
            }
        }
    }

    private TreeGridNode FindCategoryNode(TreeGridNode node)
    {
        // Walks up through Parent until a row tagged as a category is reached. It assumes the
        // starting node is inside a category.
        while (!(node.Tag is ExportConfiguration.ExportCategory))
        {
            node = node.Parent;
        }
        return node;
    }

    private void MenuDeselectAll_Click(object sender, EventArgs e)
    {
        // Clears the export box on every row, including categories and adjacent elements.
        foreach (TreeGridNode row in GetAllGridRows())
        {
            var cell = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
            if (cell != null)
            {
                cell.Value = false;
            }
        }
    }

    private void MenuGroupAllOnObjectTypeName_Click(object sender, EventArgs e)
    {
        // Turns on grouping for every object type. Category checkboxes are not updated here.
        foreach (TreeGridNode row in GetAllGridRows())
        {
            var tag = row.Tag;
            if (tag is ExportObjectType objectType)
            {
                var cell = row.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                if (cell != null)
                {
                    cell.Value = true;

                    var nameGroupLabel = row.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                    var selected = tag as ExportObjectType;
                    if (selected.ParameterGroupings.Any())
                    {
                        nameGroupLabel.Value = "[" + String.Join(";", selected.ParameterGroupings.Select(pair => pair.Parameter.Definition.Name)) + "]";
                    }
                    else
                    {
                        var typeNameParam = selected.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                        if (typeNameParam != null)
                        {
                            // The "Type Name" grouping with the value list { "*" } is added to the
                            // object at once, not when OK is pressed.
                            selected.ParameterGroupings.Add((typeNameParam, new List<string> { "*" }));
                            nameGroupLabel.Value = "[" + typeNameParam.Definition.Name + "]";
                        }
                    }
                    nameGroupLabel.Style.BackColor = System.Drawing.Color.White;
                }
            }
        }
    }

    private void MenuGroupNone_Click(object sender, EventArgs e)
    {
        foreach (DataGridViewRow row in GetAllGridRows())
        {
            var dataObj = row.Tag;
            if (dataObj is ExportObjectType)
            {
                var cell = row.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                if (cell != null)
                {
                    // Only the checkbox and the label color change. The label text and
                    // ParameterGroupings stay as they are, so turning grouping back on shows the
                    // earlier parameters again.
                    cell.Value = false;

                    var selected = dataObj as ExportObjectType;
                    if (selected != null)
                    {
                        ((DataGridViewTextBoxCell)row.Cells[groupedByColumn.Index]).Style.BackColor = System.Drawing.SystemColors.Control;
                    }
                }
            }
        }
    }

    private void ObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Without recursion, only the top-level category nodes expand, which shows their object
        // types but not the materials under them.
        Expand(treeGridView1.Nodes, false);
    }

    private void ObjectTypesMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        Expand(treeGridView1.Nodes, true);
    }

    private void ObjectTypesToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        Collapse(treeGridView1.Nodes, false);
    }

    private void ObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // With recursion, children are collapsed before their parent, so each subtree is closed
        // from the inside out.
        Collapse(treeGridView1.Nodes, true);
    }

    private void Collapse(TreeGridNodeCollection nodes, bool recursive)
    {
        foreach (TreeGridNode node in nodes)
        {
            if (recursive && node.HasChildren)
            {
                Collapse(node.Nodes, true);
            }

            node.Collapse();
        }
    }

    private void Expand(TreeGridNodeCollection nodes, bool recursive)
    {
        foreach (TreeGridNode node in nodes)
        {
            // Each parent is expanded before its children, unlike Collapse, which starts from the
            // innermost nodes.
            node.Expand();

            if (recursive && node.HasChildren)
            {
                Expand(node.Nodes, true);
            }
        }
    }
}
