/*
 * Lets the user pick, in a modal WinForms dialog, which categories, object types, materials and
 * adjacent elements of an export configuration are exported, and which object types are grouped
 * and by which parameters. The constructor fills a tree grid from the configuration and tags each
 * row with its model object. Clicks, the filter box and the Tools menu then change only cell
 * values, except for the default "Type Name" grouping, which goes straight into a type's
 * ParameterGroupings. OK closes the form only when VerifyFormData finds a checked export box.
 * Export and grouping flags reach the model only when UpdateConfigurationFromForm is called with
 * the configuration.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ExpandableGridView;
using Autodesk.Revit.DB;
using System.Linq;
using AlviRia.Sigma.Integrations.Revit2024.Grouping;
using System.Drawing;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Color = System.Drawing.Color;

namespace AlviRia.Sigma.Integrations.Revit2024.SigmaWizard
{
    /// <summary>
    /// Shows the export configuration as a tree of categories, object types, materials and adjacent
    /// elements. Each row's Tag holds its model object, and UpdateConfigurationFromForm copies the
    /// checkboxes back into it.
    /// </summary>
    public class WizardCategoryConfigurationForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds contextMenuTools, which InitializeComponent creates inside this container, so
        /// Dispose releases the menu through it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Every row the form adds is a TreeGridNode. The handlers reach rows both by grid index
        /// (Rows, RowIndex) and through the Nodes hierarchy.
        /// </summary>
        private ExpandableGridView.TreeGridView treeGridView1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Label lblGroupByHelp;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel pnlLine;
        /// <summary>
        /// Holds the regular-expression filter text that Search applies when Enter is pressed or
        /// the filter button is clicked.
        /// </summary>
        private System.Windows.Forms.TextBox txtFilter;
        private System.Windows.Forms.Button btnFilter;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Opens contextMenuTools just below itself.
        /// </summary>
        private System.Windows.Forms.Button btnTools;
        private System.Windows.Forms.ContextMenuStrip contextMenuTools;
        private System.Windows.Forms.ToolStripMenuItem menuSelectAll;
        private System.Windows.Forms.ToolStripMenuItem menuDeselectAll;
        private System.Windows.Forms.ToolStripMenuItem menuSelectAllObjectTypes;
        private System.Windows.Forms.ToolStripMenuItem menuSelectAllObjectTypesAndMaterials;
        private System.Windows.Forms.ToolStripMenuItem menuCollapseAll;
        private System.Windows.Forms.ToolStripMenuItem menuExpandAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem objectTypesToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem objectTypesAndMaterialsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem objectTypesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem objectTypesMaterialsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem categoryObjectTypesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem categoryObjectTypesAndMaterialsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeAll;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeAllObjectTypes;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeNone;
        /// <summary>
        /// Added first to the grid's columns, so its index is 0. PopulateFormFromConfig and
        /// TreeGridView1_KeyDown use index 0 directly, and Search uses this column's Index.
        /// </summary>
        private ExpandableGridView.TreeGridColumn treeColumn;
        /// <summary>
        /// A checkbox column, so every row, adjacent elements included, gets a checkbox export cell
        /// by default. The handlers still test for DataGridViewCheckBoxCell before writing.
        /// </summary>
        private System.Windows.Forms.DataGridViewCheckBoxColumn exportColumn;
        /// <summary>
        /// Declared as a text column. Rows that need a grouping checkbox receive a
        /// DataGridViewCheckBoxCell in PopulateFormFromConfig.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn groupingActiveColumn;
        /// <summary>
        /// A text column. Its cells are replaced by DataGridViewButtonCell only on types with
        /// available grouping parameters, and other rows keep an empty text cell.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn groupingBtnColumn;
        /// <summary>
        /// A read-only text column showing grouping parameter names in brackets. Its cells are cast
        /// to DataGridViewTextBoxCell, and their back colour shows grouping on (white) or off
        /// (grey).
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn groupedByColumn;

        /// <summary>
        /// Both arguments are required. InitializeComponent runs first, so the columns exist when
        /// the grid is filled.
        /// </summary>
        public WizardCategoryConfigurationForm(ExportConfiguration.ExportConfiguration config, IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            if (exportConfigurationData == null)
            {
                throw new ArgumentNullException(nameof(exportConfigurationData));
            }
            // The form keeps no reference to config. Each row's Tag holds the category, type,
            // material or adjacent-element object it came from, and that is how later edits reach
            // the model.
            PopulateFormFromConfig(config);
        }

        /// <summary>
        /// Rows.Clear makes a repeated call rebuild the grid rather than append to it.
        /// </summary>
        private void PopulateFormFromConfig(ExportConfiguration.ExportConfiguration config)
        {
            // A null configuration returns before Rows.Clear, so any rows already shown stay.
            if (config == null)
            {
                return;
            }
            treeGridView1.Rows.Clear();
            // Categories are walked Z to A and each is inserted at index 0, so the grid ends up A
            // to Z. For "Walls" then "Doors", Doors goes in last and sits on top.
            foreach (var category in config.Categories.Values.OrderByDescending(cat => cat.Name))
            {
                int pos = 0;
                TreeGridNode catNode = new TreeGridNode();
                treeGridView1.Nodes.Insert(pos, catNode);
                ++pos;
                catNode.Cells[0].Value = $"Category: {category.Name}";
                // The export cell takes the model's bool as it is. UpdateConfigurationFromForm
                // later casts it back with (bool), so it has to stay a bool.
                catNode.Cells[exportColumn.Index].Value = category.Export;
                // groupingActiveColumn is a text column, so each row that needs a checkbox gets
                // its own cell. The category box is checked only when every type groups. A
                // category with no types is checked, since All on an empty set is true.
                catNode.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell()
                {
                    ValueType = typeof(bool),
                    Value = category.ObjectTypes.All(t => t.Value.Grouping)
                };

                // FindCategoryNode stops on this ExportCategory tag, and
                // UpdateConfigurationFromForm uses the tag's type to decide which model object a
                // row writes to.
                catNode.Tag = category;
                // Light grey sets category rows apart from type, material and adjacent rows, which
                // keep the grid's default window colour.
                catNode.DefaultCellStyle.BackColor = Color.LightGray;

                // Types are appended with Add, so they show A to Z. For types "B" and "A", A is
                // added first and sits above B.
                foreach (var objectType in category.ObjectTypes.Values.OrderBy(o => o.Name))
                {
                    // Computed before any default grouping is added, so a type with available
                    // parameters but no groupings starts with an empty "Grouped by" text.
                    var hasGrouping = objectType.ParameterGroupings.Any();
                    TreeGridNode objectNode = new TreeGridNode();
                    // The category node is already in the grid when its types are added, so the
                    // Expand test below sees a non-null DataGridView.
                    catNode.Nodes.Add(objectNode);
                    objectNode.Cells[0].Value = $"Type: {objectType.Name}";
                    objectNode.Cells[exportColumn.Index].Value = objectType.Export;
                    // Every type row gets a grouping checkbox, even one without available grouping
                    // parameters, so ToggleNodesGroupSelection and the Group menus find one on
                    // each type.
                    objectNode.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell()
                    { ValueType = typeof(bool), Value = objectType.Grouping };
                    // Only types with grouping parameters get the "..." button and a "Grouped by"
                    // text. The click handler tests for the button cell, so other rows ignore
                    // clicks in that column.
                    if (objectType.AvailableGroupingParameters.Any())
                    {
                        objectNode.Cells[groupingBtnColumn.Index].ValueType = typeof(DataGridViewButtonCell);
                        objectNode.Cells[groupingBtnColumn.Index] = new DataGridViewButtonCell()
                        { Value = "..." };
                        // Parameter names are joined by ";" in brackets, so groupings on "Width"
                        // and "Height" read "[Width;Height]".
                        objectNode.Cells[groupedByColumn.Index].Value = hasGrouping ? "[" +
                                            string.Join(";", objectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]" : "";
                        if (!objectType.Grouping)
                        {
                            // Grey marks a grouping that is set up but switched off.
                            objectNode.Cells[groupedByColumn.Index].Style.BackColor = SystemColors.Control;
                        }
                    }

                    // Later handlers learn a row's role only from this tag, never from its text.
                    objectNode.Tag = objectType;
                    // Expand is only called on a node attached to the grid. A category opens when
                    // any of its types is exported, and a type opens when any of its materials or
                    // adjacent elements is.
                    if (objectType.Export && catNode.DataGridView != null)
                    {
                        catNode.Expand();
                    }

                    // Materials and adjacent elements are appended in the order walked. Each list
                    // shows Z to A below its type, with materials before adjacent elements.
                    foreach (var material in objectType.Materials.Values.OrderByDescending(o => o.Name))
                    {
                        // Material rows get an export checkbox from the column but no grouping
                        // checkbox, so a click in their Group column does nothing.
                        TreeGridNode materialNode = new TreeGridNode();
                        objectNode.Nodes.Add(materialNode);
                        materialNode.Cells[0].Value = $"Material: {material.Name}";
                        materialNode.Cells[exportColumn.Index].Value = material.Export;
                        materialNode.Tag = material;
                        if (material.Export && objectNode.DataGridView != null)
                        {
                            objectNode.Expand();
                        }
                    }

                    // An adjacent row's export box changes only through a direct click on it or
                    // through Deselect All. The select menus and the parent toggles skip these
                    // rows.
                    foreach (var adjacent in objectType.AdjacentElements.Values.OrderByDescending(o => o.Name))
                    {
                        TreeGridNode adjacentNode = new TreeGridNode();
                        adjacentNode.Cells[0].Value = $"Adjacent: {adjacent.Name}";
                        adjacentNode.Cells[exportColumn.Index].Value = adjacent.Export;
                        adjacentNode.Tag = adjacent;
                        objectNode.Nodes.Add(adjacentNode);
                        if (adjacent.Export && objectNode.DataGridView != null)
                        {
                            objectNode.Expand();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles Space only while the current cell is in the tree column. Other keys and columns
        /// fall through to the grid's default handling.
        /// </summary>
        private void TreeGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            // Space in the tree column toggles the current row's node.
            if (e.KeyCode == Keys.Space && treeGridView1.CurrentCell.ColumnIndex == 0)
            {
                // expandOnly is false, so an expanded node collapses and a collapsed one expands.
                // The node is found by searching the tree for the current row's index.
                ExpandCollapseGridNode(treeGridView1.CurrentRow.RowIndex, false);
            }
        }

        private void TreeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Every row this form adds is a TreeGridNode, and the null test skips any other row.
            TreeGridNode rowClicked = treeGridView1.Rows[e.RowIndex] as TreeGridNode;
            if (rowClicked != null)
            {
                // Each of the three columns has its own branch. Clicks in the tree and Grouped by
                // columns do nothing here.
                if (e.ColumnIndex == exportColumn.Index)
                {
                    if (rowClicked.Cells[exportColumn.Index] is DataGridViewCheckBoxCell checkBoxCell)
                    {
                        // EditMode is EditProgrammatically, so a click does not flip the checkbox
                        // and the new value is computed here. A null cell value negates to null,
                        // and the ?? below then checks the row.
                        bool? checkValue = !(checkBoxCell.Value as bool?);
                        // Not recursive: changes the row itself plus its direct object-type and
                        // material children, following the rules in ToggleNodesExportSelection.
                        ToggleNodesExportSelection(rowClicked, checkValue ?? true, false);
                    }
                }
                else if (e.ColumnIndex == groupingActiveColumn.Index)
                {
                    if (rowClicked.Cells[groupingActiveColumn.Index] is DataGridViewCheckBoxCell checkBoxCell)
                    {
                        // The same negation as the export box: a checked box gives false, and an
                        // unchecked or empty one gives true.
                        bool? checkValue = !(checkBoxCell.Value as bool?);
                        // recurse is true here. A category click spreads to its types, and
                        // unchecking a type also unchecks its category.
                        ToggleNodesGroupSelection(rowClicked, checkValue ?? true, true);
                    }
                }
                else if (e.ColumnIndex == groupingBtnColumn.Index)
                {
                    if (rowClicked.Cells[groupingBtnColumn.Index] is DataGridViewButtonCell buttonCell)
                    {
                        if (rowClicked.Tag is ExportObjectType exportedObjectType)
                        {
                            // The using block disposes the dialog once it has returned and been
                            // closed.
                            using (GroupingConfiguration dialog =
                                new GroupingConfiguration(exportedObjectType))
                            {
                                var dialogRes = dialog.ShowDialog();
                                // The result is a nullable bool. Only an explicit true is applied,
                                // so null counts as cancelled.
                                if (dialogRes == true)
                                {
                                    // The dialog may have changed Grouping and ParameterGroupings
                                    // on the model, so both cells are re-read from it.
                                    if (rowClicked.Cells[groupingActiveColumn.Index] is DataGridViewCheckBoxCell groupCheckValue)
                                    {
                                        // The checkbox takes the model's Grouping as the dialog
                                        // left it. UpdateConfigurationFromForm then sees no change
                                        // for this type, and so leaves SigmaFileName alone, unless
                                        // the box is clicked again.
                                        groupCheckValue.Value = exportedObjectType.Grouping;
                                    }

                                    if (rowClicked.Cells[groupedByColumn.Index] is DataGridViewTextBoxCell groupedBy)
                                    {
                                        // If no groupings are left, the text reads "[]".
                                        groupedBy.Value = "[" +
                                                          string.Join(";", exportedObjectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                                        groupedBy.Style.BackColor = Color.White;
                                    }
                                }
                                dialog.Close();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the search at the top-level category nodes. The bool result says whether a node
        /// with that row index was found.
        /// </summary>
        private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly)
        {
            return ExpandCollapseGridNode(treeGridView1.Nodes, rowIndex, expandOnly);
        }
        /// <summary>
        /// Depth-first search by row index. It stops at the first match and returns true, so the
        /// calls above stop too. expandOnly forces Expand; otherwise the node toggles.
        /// </summary>
        private bool ExpandCollapseGridNode(TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
        {
            // Siblings are tried in order, and each sibling's whole subtree is searched before the
            // next sibling.
            for (int index = 0; index < nodes.Count; index++)
            {
                TreeGridNode child = nodes[index];
                if (child.RowIndex == rowIndex)
                {
                    if (expandOnly == true || !child.IsExpanded)
                    {
                        child.Expand();
                    }
                    else
                    {
                        child.Collapse();
                    }
                    return true;
                }
                else
                {
                    if (ExpandCollapseGridNode(child.Nodes, rowIndex, expandOnly))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Writes every row's cells back into the tagged model objects. Every export cell, and
        /// every type's grouping cell, must hold a bool, or the cast throws.
        /// </summary>
        internal void UpdateConfigurationFromForm(ExportConfiguration.ExportConfiguration _config)
        {
            // Set to false unconditionally, so the per-row Export flags below decide what is
            // exported.
            _config.ExportAllCategories = false;
            // Visits all rows, including those under collapsed nodes and those hidden by the
            // filter, so hidden rows still write their boxes back.
            var gridRows = GetAllGridRows();
            foreach (DataGridViewRow row in gridRows)
            {
                var objData = row.Tag;
                if (objData is ExportCategory excat)
                {
                    // A category's grouping box is not read. Only type rows carry Grouping back to
                    // the model.
                    excat.Export = (bool) row.Cells[exportColumn.Index].Value;
                }
                else if (objData is ExportObjectType exot)
                {
                    exot.Export = (bool)row.Cells[exportColumn.Index].Value;
                    // The grouping cell is filled from objectType.Grouping when the grid is built
                    // and afterwards only ever set to bools, so this cast holds for type rows.
                    var groupValue = (bool)row.Cells[groupingActiveColumn.Index].Value;
                    // Only an actual change of grouping clears the Sigma file name and
                    // UpdateSigmaFile. An unchanged value leaves them alone.
                    if (exot.Grouping != groupValue)
                    {
                        exot.Grouping = groupValue;
                        if (_config.UpdateSigmaFile)
                        {
                            _config.SigmaFileName = string.Empty;
                            _config.UpdateSigmaFile = false;
                        }
                    }
                }
                else if(objData is ExportMaterial exmat)
                {
                    exmat.Export = (bool)row.Cells[exportColumn.Index].Value;
                }
                else if (objData is ExportAdjacentElement exadjel)
                {
                    // Adjacent elements carry only Export and have no grouping state.
                    exadjel.Export = (bool)row.Cells[exportColumn.Index].Value;
                }
            }
        }

        private void TreeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e)
        {}
        private void TreeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            var gridRow = treeGridView1.Rows[e.RowIndex];
            // Only cells of the library's DataGridViewTextButtonCell type are affected. The button
            // and checkbox cells this form creates are not.
            if(gridRow.Cells[e.ColumnIndex] is DataGridViewTextButtonCell buttonCell)
            {
                // The cell's button is shown only on type and material rows.
                buttonCell.ShowButton = gridRow.Tag is ExportObjectType || gridRow.Tag is ExportMaterial;
            }
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form. If verification fails, the form stays
            // open.
            if (VerifyFormData())
            {
                // Only OK sets DialogResult in code. Cancel closes the form through the
                // DialogResult set on btnCancel in InitializeComponent.
                DialogResult = DialogResult.OK;
            }
        }

        private bool VerifyFormData()
        {
            bool verifyResult = false;
            // Walks every row, visible or not, so a checked row hidden by the filter still counts.
            var gridRows = GetAllGridRows();
            foreach (DataGridViewRow row in gridRows)
            {
                // A null export cell counts as unchecked. Any checked row passes, whether
                // category, type, material or adjacent element.
                if (row.Cells[exportColumn.Index].Value != null && (bool)row.Cells[exportColumn.Index].Value == true)
                {
                    verifyResult = true;
                    // The first checked row ends the loop.
                    break;
                }
            }
            if (verifyResult == false)
            {
                // Shown only when no row at all is checked. The dialog then stays open.
                MessageBox.Show("Please select at least one category to export.", "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            return verifyResult;
        }

        private void BtnFilter_Click(object sender, EventArgs e)
        {
            // Runs the same search as pressing Enter in the filter box.
            Search(txtFilter.Text);
        }

        /// <summary>
        /// Recursion reaches the root first, so ancestors are expanded before the node itself, top
        /// down.
        /// </summary>
        private void ExpandNodeRecursivelyFromTop(TreeGridNode node)
        {
            if (node == null)
            {
                return;
            }
            else
            {
                ExpandNodeRecursivelyFromTop(node.Parent);
                node.Expand();
            }
        }

        private void Search(string searchFor)
        {
            // The filter text is a regular expression, so characters such as "(" or "[" keep their
            // regex meaning. A malformed pattern leaves the rows as they are, and an empty pattern
            // matches every row.
            Regex regex;
            try
            {
                // IgnoreCase lets "wall" match "Category: Walls". The pattern is built again on
                // every search.
                regex = new Regex(searchFor, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                // Only the ArgumentException from a malformed pattern is caught, and the grid
                // stays exactly as the previous search left it.
                return;
            }
            var rowNodes = GetAllGridRows();
            foreach (var rowNode in rowNodes)
            {
                // The matched text includes the "Category: " or "Type: " prefix, so a filter of
                // "type" matches every type row.
                string value = rowNode.Cells[treeColumn.Index].Value == null ? "" :
                                        (string)rowNode.Cells[treeColumn.Index].Value;
                // GetAllGridRows lists parents before children. A parent hidden here is made
                // visible again when a later descendant matches and walks up to it.
                if (!regex.IsMatch(value))
                {
                    rowNode.Visible = false;
                    continue;
                }
                else
                {
                    // For the filter "oak" over Category: Doors, Type: Single, Material: Oak, the
                    // category and the type are hidden first. The material then matches, and this
                    // walk shows the material, the type and the category in turn.
                    var walkNode = rowNode;
                    while (walkNode != null)
                    {
                        walkNode.Visible = true;
                        // An empty filter only shows rows again and leaves expansion as it is.
                        if (!string.IsNullOrEmpty(searchFor))
                        {
                            // Each row on the walk is expanded together with all its ancestors, so
                            // the path from the category down to the matched row ends up open.
                            ExpandNodeRecursivelyFromTop(walkNode);
                        }

                        walkNode = walkNode.Parent;
                    }
                }
            }

        }

        /// <summary>
        /// Pre-order: each node comes before its descendants, including those under collapsed
        /// nodes. Search relies on this order.
        /// </summary>
        private List<TreeGridNode> GetAllGridRows()
        {
            List<TreeGridNode> rows = new List<TreeGridNode>();
            GetAllGridRowsRecursively(rows, treeGridView1.Nodes);
            return rows;
        }
        private void GetAllGridRowsRecursively(List<TreeGridNode> rows, TreeGridNodeCollection nodes)
        {
            foreach (TreeGridNode rowNode in nodes)
            {
                rows.Add(rowNode);
                GetAllGridRowsRecursively(rows, rowNode.Nodes);
            }
        }  
        private void TreeGridView1_NodeExpanding(object sender, ExpandingEventArgs e)
        {
            //Display all child nodes
            foreach(TreeGridNode child in e.Node.Nodes)
            {
                // Shows all children of a node the user opens, including ones a filter had hidden.
                child.Visible = true;
            }
        }

        private void TxtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return starts a search; typing alone does not filter.
            if(e.KeyCode == Keys.Return)
            {
                Search(txtFilter.Text);
                // Marks the Return key as handled once the search has run.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Only type rows are checked; category rows keep their value.
        /// </summary>
        private void MenuSelectAllObjectTypes_Click(object sender, EventArgs e)
        {
            var rows = GetAllGridRows();
            foreach(var row in rows)
            {
                if(row.Tag is ExportObjectType exportObjType)
                {
                    // Every type row holds a checkbox export cell from the column, so this test
                    // passes for each type built by PopulateFormFromConfig.
                    if (row.Cells[exportColumn.Index] is DataGridViewCheckBoxCell chkCell)
                    {
                        // A collapsed category is opened so the newly selected types show.
                        // DataGridView is tested because Expand is only done on attached nodes.
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                        {
                            row.Parent.Expand();
                        }
                        // Only the cell changes; the model's Export is written by
                        // UpdateConfigurationFromForm. Material and adjacent rows keep their
                        // boxes.
                        chkCell.Value = true;
                    }
                }
            }
        }

        private void BtnTools_Click(object sender, EventArgs e)
        {
            // The menu opens at the button's left edge, offset down by the button's height, so it
            // appears just under it.
            contextMenuTools.Show(btnTools, 0, btnTools.Height);
        }

        private void MenuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
        {
            var rows = GetAllGridRows();
            foreach (var row in rows)
            {
                var rowTag = row.Tag;
                // Adjacent rows are left as they are, and category boxes are not checked either.
                if (rowTag is ExportObjectType || rowTag is ExportMaterial)
                {
                    if (row.Cells[exportColumn.Index] is DataGridViewCheckBoxCell chkCell)
                    {
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                        {
                            row.Parent.Expand();
                        }
                        chkCell.Value = true;
                    }
                }
            }
        }

        private void CategoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A row must be current. The category is found from the current row, whatever level it
            // is on.
            TreeGridNode categoryNode = FindCategoryNode(treeGridView1.CurrentRow);
            // recurse is false: the category and its direct types are checked, and the types'
            // materials keep their state.
            ToggleNodesExportSelection(categoryNode, true, false);
        }

        private void CategoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeGridNode categoryNode = FindCategoryNode(treeGridView1.CurrentRow);
            // recurse is true: the category, each type and each type's materials are checked
            // through the nested calls, while adjacent elements stay as they were.
            ToggleNodesExportSelection(categoryNode, true, true);
        }

        /// <summary>
        /// Sets the node's own export box, then handles its direct type and material children.
        /// Unchecking a type clears the type and its materials. Checking a category without
        /// recursion checks the category and its types. With recurse true, checking a category
        /// reaches every material through the nested calls, since each call sets its own node's
        /// box.
        /// </summary>
        private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            // Toggle itself
            if (node.Cells[exportColumn.Index] is DataGridViewCheckBoxCell cell)
            {
                cell.Value = checkValue;
            }

            // Toggle immediate children, only handling specific object types
            foreach (TreeGridNode childNode in node.Nodes)
            {
                var childTagObject = childNode.Tag;
                // Adjacent-element children are never changed by this method, whether checking or
                // unchecking.
                if (childTagObject is ExportObjectType || childTagObject is ExportMaterial)
                {
                    if (childNode.Cells[exportColumn.Index] is DataGridViewCheckBoxCell childCell)
                    {
                        // childNode.Parent is the node being toggled. That node is opened whenever
                        // it has a type or material child, even when the child's box is left
                        // unchanged.
                        if (childNode.Parent != null && childNode.Parent.DataGridView != null && !childNode.Parent.IsExpanded)
                        {
                            childNode.Parent.Expand();
                        }
                        // Checking fills a child here only in a non-recursive toggle, and only for
                        // an object type. A recursive toggle sets each child through the call
                        // below instead. Unchecking always clears types and materials, so
                        // unchecking a type clears its materials while checking it leaves them as
                        // they were.
                        if ((!recurse && childTagObject is ExportObjectType)
                                        || !checkValue)
                        {
                            childCell.Value = checkValue;
                        }
                    }

                    // When unchecking, the child has already been cleared above. The nested call
                    // clears it again and then clears the child's own type or material children.
                    if (recurse)
                    {
                        // Recursively turn on if desired
                        ToggleNodesExportSelection(childNode, checkValue, recurse);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the grouping box of a category or type and updates the "Grouped by" text of each
        /// type it touches. Material and adjacent rows have no grouping box and are skipped.
        /// </summary>
        private void ToggleNodesGroupSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            var nodeTagObject = node.Tag;
            if (nodeTagObject is ExportMaterial || nodeTagObject is ExportAdjacentElement)
            {
                return;
            }
            // Toggle group itself
            DataGridViewCheckBoxCell cell = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
            if (cell != null)
            {
                cell.Value = checkValue;
            }
            if (node.Tag is ExportObjectType exportObjType)
            {
                // For a single type the model's Grouping is written later by
                // UpdateConfigurationFromForm, which picks it up from the cell.
                DataGridViewTextBoxCell groupedBy = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                // Reads back the value just written, so this branch follows checkValue.
                if ((bool)cell.Value == true)
                {
                    if (exportObjType.ParameterGroupings.Any() == true)
                    {
                        groupedBy.Value = "[" +
                                          string.Join(";", exportObjType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                    }
                    else
                    {
                        // With no grouping chosen yet, the "Type Name" parameter with the value
                        // list { "*" } is added as the default. If the type offers no such
                        // parameter, the grouping list stays empty and the text is left unchanged.
                        Parameter param = exportObjType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                        if (param != null)
                        {
                            // This adds to the model's list immediately, not when
                            // UpdateConfigurationFromForm runs.
                            exportObjType.ParameterGroupings.Add((param, new List<string>() { "*" }));
                            // Only the parameter name is shown; the "*" value list is not
                            // displayed.
                            groupedBy.Value = "[" + param.Definition.Name + "]";
                        }
                    }
                    // White marks grouping as active, the same colour the grouping dialog path
                    // sets.
                    groupedBy.Style.BackColor = Color.White;
                }
                else
                {
                    // Unchecking here clears the text, unlike Group none, which keeps the text and
                    // only greys it.
                    groupedBy.Value = "";
                    groupedBy.Style.BackColor = SystemColors.Control;
                }
            }

            // The type branch below calls this method with recurse false for the category, so the
            // category update does not loop back into its types.
            if (!recurse)
            {
                return;
            }

            // Unchecking a type also unchecks its category, without recursing, so sibling types
            // keep their state. This keeps the category box checked only when all its types group.
            // Checking a type never checks the category again.
            if (nodeTagObject is ExportObjectType)
            {
                if (!checkValue)
                {
                    // The parent is the category node. Its tag is not an ExportObjectType, so only
                    // its checkbox changes.
                    ToggleNodesGroupSelection(node.Parent, checkValue, false);
                }
            }
            else
            {
                // For a category, only child object types are touched, and their model Grouping is
                // not written here. UpdateConfigurationFromForm picks it up from the cell.
                foreach (TreeGridNode childNode in node.Nodes)
                {
                    var childTagObject = childNode.Tag;

                    // The loop repeats the single-type steps inline instead of calling this method
                    // for each child. So a category unchecking its types never runs the type
                    // branch that would uncheck the category again.
                    if (childTagObject is ExportObjectType exportChildObjType)
                    {
                        if (childNode.Cells[groupingActiveColumn.Index] is DataGridViewCheckBoxCell groupingCell)
                        {
                            if (childNode.Parent != null && childNode.Parent.DataGridView != null && !childNode.Parent.IsExpanded)
                            {
                                childNode.Parent.Expand();
                            }
                            // Each child type takes the category's new value. Checking a category
                            // therefore turns on grouping for every type, adding the "Type Name"
                            // default where a type has no grouping.
                            groupingCell.Value = checkValue;
                            DataGridViewTextBoxCell groupedBy = childNode.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                            if ((bool)groupingCell.Value == true)
                            {
                                if (exportChildObjType.ParameterGroupings.Any() == true)
                                {
                                    groupedBy.Value = "[" +
                                                      string.Join(";", exportChildObjType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                                }
                                else
                                {
                                    Parameter param = exportChildObjType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                                    if (param != null)
                                    {
                                        // Added to the model right away, just as in the
                                        // single-type branch.
                                        exportChildObjType.ParameterGroupings.Add((param, new List<string>() { "*" }));
                                        groupedBy.Value = "[" + param.Definition.Name + "]";
                                    }
                                }
                                groupedBy.Style.BackColor = Color.White;
                            }
                            else
                            {
                                groupedBy.Value = "";
                                groupedBy.Style.BackColor = SystemColors.Control;
                            }
                        }
                    }
                }
            }


        }
        /// <summary>
        /// Walks up until a category tag is found. The start node must be a category or lie under
        /// one, otherwise Parent becomes null and the loop throws. Rows built by
        /// PopulateFormFromConfig always meet this.
        /// </summary>
        private TreeGridNode FindCategoryNode(TreeGridNode node)
        {
            // The loop starts at the given node, so a category row returns itself. For a material
            // row it climbs from material to type to category.
            var tagObject = node.Tag;
            while (!(tagObject is ExportCategory))
            {
                node = node.Parent;
                tagObject = node.Tag;
            }
            return node;
        }

        /// <summary>
        /// Clears every row with an export checkbox, at every level.
        /// </summary>
        private void MenuDeselectAll_Click(object sender, EventArgs e)
        {
            var rows = GetAllGridRows();
            foreach (var row in rows)
            {
                if (row.Cells[exportColumn.Index] is DataGridViewCheckBoxCell chkCell)
                {
                    // Only export cells change; grouping boxes are left as they are.
                    chkCell.Value = false;
                }
            }
        }

        /// <summary>
        /// Checks the grouping box of every type and fills its "Grouped by" text, using the "Type
        /// Name" default where none is set. The model's Grouping is written later by
        /// UpdateConfigurationFromForm.
        /// </summary>
        private void MenuGroupAllOnObjectTypeName_Click(object sender, EventArgs e)
        {
            var rows = GetAllGridRows();
            foreach (var row in rows)
            {
                var rowTag = row.Tag;
                // Category rows are skipped, so their grouping box keeps its value even when all
                // their types now group.
                if (rowTag is ExportObjectType exportObjType)
                {
                    if (row.Cells[groupingActiveColumn.Index] is DataGridViewCheckBoxCell groupCell)
                    {
                        groupCell.Value = true;

                        DataGridViewTextBoxCell groupedBy = row.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                        ExportObjectType exTag = rowTag as ExportObjectType;
                        // Existing groupings are shown as they are, and the default is added only
                        // to types that have none.
                        if (exTag.ParameterGroupings.Any() == true)
                        {
                            groupedBy.Value = "[" +
                                              string.Join(";", exTag.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                        }
                        else
                        {
                            // Picks the first available parameter whose definition name is "Type
                            // Name".
                            Parameter param = exTag.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                            if (param != null)
                            {
                                exTag.ParameterGroupings.Add((param, new List<string>() { "*" }));
                                groupedBy.Value = "[" + param.Definition.Name + "]";
                            }
                        }
                        groupedBy.Style.BackColor = Color.White;
                    }
                }
            }
        }    

        /// <summary>
        /// Unchecks every type's grouping box; UpdateConfigurationFromForm writes Grouping to the
        /// model later. The "Grouped by" text is kept and only
        /// greyed, and category boxes are left unchanged.
        /// </summary>
        private void MenuGroupNone_Click(object sender, EventArgs e)
        {
            var rows = GetAllGridRows();
            foreach (DataGridViewRow row in rows)
            {
                var rowTag = row.Tag;
                if (rowTag is ExportObjectType exportObjType)
                {
                    if (row.Cells[groupingActiveColumn.Index] is DataGridViewCheckBoxCell groupCell)
                    {
                        // UpdateConfigurationFromForm will then clear Grouping on each type that
                        // had it on. That change also clears SigmaFileName when UpdateSigmaFile is
                        // set.
                        groupCell.Value = false;
                        if (rowTag is ExportObjectType groupedObj)
                        {
                            // The model's Grouping is written later by UpdateConfigurationFromForm.

                            DataGridViewTextBoxCell groupedBy = row.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                            // Greying without clearing keeps the names visible. Checking the box
                            // again rebuilds the same text from the unchanged ParameterGroupings.
                            groupedBy.Style.BackColor = SystemColors.Control;
                        }
                    }
                }
            }
        }

        private void ObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Expands categories only, which shows their types. The materials variant below also
            // expands every type.
            Expand(treeGridView1.Nodes, false);
        }

        private void ObjectTypesMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Bound to Expand All, Object Types and Materials: every node at every level opens,
            // each before its children.
            Expand(treeGridView1.Nodes, true);
        }

        /// <summary>
        /// Bound to Collapse All, Object Types: only the categories collapse, and their types keep
        /// their own expanded state.
        /// </summary>
        private void ObjectTypesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, false);
        }

        /// <summary>
        /// Bound to Collapse All, Object Types and Materials: every type collapses before its
        /// category does.
        /// </summary>
        private void ObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, true);
        }

        private void Collapse(TreeGridNodeCollection nodes, bool recursive)
        {
            // Children collapse before their parent. With recursive false, only the top level of
            // categories collapses.
            foreach(TreeGridNode node in nodes)
            {
                if(recursive && node.HasChildren)
                {
                    Collapse(node.Nodes, true);
                }
                node.Collapse();
            }
        }

        /// <summary>
        /// Each node expands before its children, the same top-down order
        /// ExpandNodeRecursivelyFromTop uses.
        /// </summary>
        private void Expand(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                node.Expand();
                if (recursive && node.HasChildren)
                {
                    Expand(node.Nodes, true);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the container also disposes contextMenuTools, which was created inside it.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires every handler used above. The order in Columns.AddRange
        /// fixes the column indexes, with the tree column at 0, and EditMode EditProgrammatically
        /// keeps clicks from flipping checkbox cells by themselves. The Group all and Group none
        /// menu items run MenuGroupAllOnObjectTypeName_Click and MenuGroupNone_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle headerCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle defaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardCategoryConfigurationForm));
            System.Windows.Forms.DataGridViewCellStyle treeColumnCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle groupingBtnCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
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
            this.label1.Text = "Specify which elements and materials you would like to export based on category and type.";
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
            headerCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            headerCellStyle.BackColor = System.Drawing.SystemColors.Control;
            headerCellStyle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            headerCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            headerCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.treeGridView1.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.treeGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.treeGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.treeColumn,
            this.exportColumn,
            this.groupingActiveColumn,
            this.groupingBtnColumn,
            this.groupedByColumn});
            defaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            defaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
            defaultCellStyle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            defaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            defaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            defaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            defaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.treeGridView1.DefaultCellStyle = defaultCellStyle;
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
            treeColumnCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.treeColumn.DefaultCellStyle = treeColumnCellStyle;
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
            groupingBtnCellStyle.Padding = new System.Windows.Forms.Padding(10, 2, 10, 2);
            this.groupingBtnColumn.DefaultCellStyle = groupingBtnCellStyle;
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
    }
}
