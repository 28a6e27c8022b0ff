/*
 * Shows a dialog in which the user picks which categories, object types, materials and adjacent
 * elements of an export configuration are exported, and which categories and object types are
 * itemized. The constructor fills a three-level tree grid from the configuration and attaches each
 * configuration object to its row's Tag. UpdateConfigurationFromForm later walks every row and
 * copies the check box states back into those objects. In between, click handlers and Tools menu
 * items set check boxes across whole branches, and Search hides rows whose title does not match a
 * regular expression. The OK button closes the dialog only when at least one row is marked for
 * export; writing the configuration back is a separate call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AdvancedDataGridView;
using AlviRia.Sigma.Utilities;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaWizard
{
    /// <summary>
    /// Categories are top-level nodes, object types are their children, and materials and adjacent
    /// elements are children of object types. The row's Tag tells which kind a row is, and every
    /// handler branches on that Tag rather than on the tree level.
    /// </summary>
    public class WizardCategoryConfigurationForm : Form
    {
        #region Private fields

        private IExportConfigurationData _exportConfigurationData = null;
        private VerifyCategoryConfigurationForm _verifyForm = null;
        /// <summary>
        /// Set only while Search runs, so that the NodeExpanding handler does not undo the
        /// visibility Search has just set when Search expands the ancestors of matching rows.
        /// </summary>
        private bool _searching = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Controls are built first because PopulateFormFromConfig fills treeGridView1 and reads
        /// the column indexes. A null argument throws ArgumentNullException before any data is
        /// loaded.
        /// </summary>
        public WizardCategoryConfigurationForm(ExportConfiguration.ExportConfiguration config, IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();

            //
            // Argument validation
            if (config == null) throw new ArgumentNullException("config");
            if (exportConfigurationData == null) throw new ArgumentNullException("exportConfigurationData");

            //
            // Fields initialization
            _config = config;
            _exportConfigurationData = exportConfigurationData;

            //
            // Populate form controls from Export Configuration
            PopulateFormFromConfig(config);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Populates the user interface with data from Export Configuration
        /// </summary>
        /// <param name="config">Export configuration</param>
        private void PopulateFormFromConfig(ExportConfiguration.ExportConfiguration config)
        {
            // A null configuration leaves the grid as the designer built it. Otherwise existing
            // rows are cleared first, so calling this again does not duplicate nodes.
            if (config == null) return;

            //
            treeGridView1.Rows.Clear();

            //
            // Load categories
            foreach (ExportCategory category in config.Categories.Values)
            {
                //
                // Category is the top level node

                // Category node
                String categoryNodeTitle = String.Format("Category: {0}", category.Name);

                // Category node insert index
                int categoryNodeIndex = 0;

                // Sort node insert based on node title
                for (; categoryNodeIndex < treeGridView1.Nodes.Count; categoryNodeIndex++)
                {
                    // Categories are kept sorted by title as they are inserted. Only nodes at
                    // Level 1 are compared, and the loop stops at the first one whose title sorts
                    // after the new one, ignoring case. For example, with Doors and Walls present,
                    // Floors compares after Doors and before Walls, so it goes in at index 1. If
                    // no title is greater, the index ends at Nodes.Count and the node is appended.
                    if (treeGridView1.Nodes[categoryNodeIndex].Level != 1)
                        continue;

                    String existingNodeText = treeGridView1.Nodes[categoryNodeIndex].Cells[0].Value.ToString();

                    // Node index is after node with smaller title
                    int sortValue = String.Compare(categoryNodeTitle, existingNodeText, StringComparison.InvariantCultureIgnoreCase);
                    if (sortValue < 0) 
                    {
                        break;
                    } 
                }

                // 
                TreeGridNode categoryNode = new TreeGridNode();
                // The node is inserted before its cells, Tag and style are set. The Tag is what
                // UpdateConfigurationFromForm later reads to know which configuration object the
                // row belongs to.
                treeGridView1.Nodes.Insert(categoryNodeIndex, categoryNode);
                categoryNode.Cells[0].Value = categoryNodeTitle;            // Category display name
                categoryNode.Cells[exportColumn.Index].Value = category.Export;   // Export flag
                categoryNode.Cells[itemizeColumn.Index].Value = category.Itemize; // Itemize flag
                categoryNode.Tag = category;                                    // Attach our object to the node
                categoryNode.DefaultCellStyle.BackColor = Color.LightGray;


                //
                // Add object types
                foreach (ExportObjectType objectType in category.ObjectTypes.Values)
                {
                    // Object type node
                    TreeGridNode objectTypeNode = categoryNode.Nodes.Add(
                        String.Format("Type: {0}", objectType.Name),
                        objectType.Export,
                        objectType.Itemize);
                    // The values passed to Nodes.Add above fill the title, Export and Itemize
                    // columns in that order.
                    objectTypeNode.Tag = objectType;

                    // Expand if object type export is selected
                    if (objectType.Export) 
                        if(categoryNode.DataGridView != null) 
                            categoryNode.Expand();

                    //
                    // Add materials
                    foreach (ExportMaterial material in objectType.Materials.Values)
                    {
                        // A parent is expanded only when it is already attached to a grid
                        // (DataGridView not null). Any checked material expands its object type,
                        // so the selection is visible when the dialog opens.
                        TreeGridNode materialNode = objectTypeNode.Nodes.Add(
                            String.Format("Material: {0}", material.Name), 
                            material.Export,
                            null);
                        // Materials have no Itemize choice, so the Itemize check box cell is
                        // replaced by an empty text cell. Because of this, code that casts the
                        // Itemize cell to DataGridViewCheckBoxCell gets null for material rows,
                        // and UpdateConfigurationFromForm never reads Itemize for them.
                        materialNode.Cells[itemizeColumn.Index].Value = false;
                        materialNode.Cells[itemizeColumn.Index] = new DataGridViewTextBoxCell();
                        materialNode.Cells[itemizeColumn.Index].Value = "";
                        materialNode.Tag = material; // Attach our material object to the node

                        // Expand if material export is selected
                        if (material.Export) 
                            if(objectTypeNode.DataGridView != null)
                                objectTypeNode.Expand();
                    }

                    //
                    // Add / Initialize adjacent elements
                    foreach (ExportAdjacentElement adjacentElement in objectType.AdjacentElements.Values)
                    {
                        // Adjacent elements get the same treatment as materials: a checkable
                        // Export cell, a blank text cell instead of Itemize, and a checked state
                        // that expands the object type.
                        TreeGridNode adjacentNode = objectTypeNode.Nodes.Add(
                            String.Format("Adjacent: {0}", adjacentElement.Name),
                            adjacentElement.Export,
                            null);
                        adjacentNode.Cells[itemizeColumn.Index].Value = false;
                        adjacentNode.Cells[itemizeColumn.Index] = new DataGridViewTextBoxCell();
                        adjacentNode.Cells[itemizeColumn.Index].Value = "";
                        adjacentNode.Tag = adjacentElement; // Attach our adjacent element object to the node

                        // Expand if adjacent element export is selected
                        if (adjacentElement.Export)
                            if (objectTypeNode.DataGridView != null)
                                objectTypeNode.Expand();
                    }
                }
            }

        }
        #endregion

        #region Control event handlers

        /// <summary>
        /// Space on a title cell toggles the current row between expanded and collapsed; this
        /// handler does nothing with the key on the check box columns.
        /// </summary>
        private void treeGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            //
            if (e.KeyCode == Keys.Space)
                if (treeGridView1.CurrentCell.ColumnIndex == 0)
                    ExpandCollapseGridNode(treeGridView1.CurrentRow.RowIndex, false);

        }

        /// <summary>
        /// The grid edits only programmatically, so clicking a check box does not change it by
        /// itself. This handler computes the new state as the opposite of the current one, treating
        /// null as unchecked, and applies it through the toggle methods.
        /// </summary>
        private void treeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            //
            // Check the row / header node

            if (e.RowIndex < 0)
                return;

            TreeGridNode node = treeGridView1.Rows[e.RowIndex] as TreeGridNode;
            if (node == null)
                return;

            // Toggle state of all elements in the row when cell checkbox is checked


            // Is this Export or Itemize column?
            if (e.ColumnIndex == exportColumn.Index)
            {
                // Export clicks do not recurse. Checking or unchecking a category also sets its
                // object types, and unchecking an object type clears its materials, as traced in
                // ToggleNodesExportSelection.
                DataGridViewCheckBoxCell nodeExportCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (nodeExportCell != null)
                    ToggleNodesExportSelection(node, nodeExportCell.Value == null || !(bool)nodeExportCell.Value, false);
            }
            else if (e.ColumnIndex == itemizeColumn.Index)
            {
                // Itemize clicks recurse one level: a category sets all its object types, and
                // unitemizing an object type also unitemizes its category. For material and
                // adjacent rows the Itemize cell is a text cell, so the cast gives null and
                // nothing happens.
                DataGridViewCheckBoxCell nodeItemizeCell = node.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
                if (nodeItemizeCell != null)
                    ToggleNodesItemizeSelection(node, nodeItemizeCell.Value == null || !(bool)nodeItemizeCell.Value, true);
            }

            
        }

        /// <summary>
        /// Returns whether a node with that row index was found anywhere in the tree.
        /// </summary>
        private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly)
        {
            // When user click on one of the grid node we need to expand / collapse adequate node
            // since TreeGridView doesn't do it for us.
            return ExpandCollapseGridNode(treeGridView1.Nodes, rowIndex, expandOnly);
        }


        /// <summary>
        /// Depth-first search for the node whose RowIndex equals rowIndex. Each node is checked
        /// before its children, and the search stops at the first hit. With expandOnly true the
        /// node is always expanded; otherwise an expanded node is collapsed and a collapsed one
        /// expanded.
        /// </summary>
        private bool ExpandCollapseGridNode(TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
        {
            for (int i = 0; i < nodes.Count; i++ )
            {
                TreeGridNode childNode = nodes[i];
                if (childNode.RowIndex == rowIndex)
                {
                    //
                    // Found!
                    if (expandOnly || !childNode.IsExpanded)
                        childNode.Expand();
                    else
                        childNode.Collapse();
                    return true;
                }

                //
                // Not found - look in children
                bool foundNode = ExpandCollapseGridNode(childNode.Nodes, rowIndex, expandOnly);
                if (foundNode)
                    return true;
            }

            return false;

        }


        /// <summary>
        /// Updates specified configuration based on the state of form controls
        /// </summary>
        /// <param name="_config"></param>
        internal void UpdateConfigurationFromForm(ExportConfiguration.ExportConfiguration _config)
        {
            //
            // Since UI allow only selection of a subset of categories, ExportAllCategories is always FALSE!
            _config.ExportAllCategories = false;

            // 
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                // Each row's Tag is tested against all four types, and a row matches at most one,
                // so only that block runs. Export cells are cast straight to bool; every row gets
                // a bool Export value in PopulateFormFromConfig, and the handlers only ever store
                // bools.
                object tag = row.Tag;

                ExportCategory category = tag as ExportCategory;
                if (category != null)
                {
                    // Here _config is the parameter, which hides the field of the same name; this
                    // method does not touch the field.
                    category.Export = (bool)row.Cells[exportColumn.Index].Value;
                    bool itemize = (bool)row.Cells[itemizeColumn.Index].Value;
                    // Only an actual change of Itemize on a category or object type clears
                    // SigmaFileName and turns UpdateSigmaFile off, and only when UpdateSigmaFile
                    // was on. Rows whose Itemize is unchanged leave both settings untouched.
                    if (category.Itemize != itemize)
                    {
                        category.Itemize = itemize;
                        if (_config.UpdateSigmaFile)
                        {
                            _config.SigmaFileName = string.Empty;
                            _config.UpdateSigmaFile = false;
                        }
                    }
                }

                ExportObjectType objectType = tag as ExportObjectType;
                if (objectType != null)
                {
                    objectType.Export = (bool)row.Cells[exportColumn.Index].Value;
                    bool itemize = (bool)row.Cells[itemizeColumn.Index].Value;
                    if (objectType.Itemize != itemize)
                    {
                        objectType.Itemize = itemize;
                        if (_config.UpdateSigmaFile)
                        {
                            _config.SigmaFileName = string.Empty;
                            _config.UpdateSigmaFile = false;
                        }
                    }
                }

                // Materials and adjacent elements carry only an Export flag, since their Itemize
                // cell is a blank text cell.
                ExportMaterial material = tag as ExportMaterial;
                if (material != null)
                {
                    material.Export = (bool)row.Cells[exportColumn.Index].Value;
                }

                ExportAdjacentElement adjacent = tag as ExportAdjacentElement;
                if (adjacent != null)
                {
                    adjacent.Export = (bool)row.Cells[exportColumn.Index].Value;
                }
            }
        }


        /// <summary>
        /// Handle button click in the grid. This is not being used currently.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every cell entry but affects only DataGridViewTextButtonCell cells. Their button
        /// is shown for object type and material rows and hidden for all others.
        /// </summary>
        private void treeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = treeGridView1.Rows[e.RowIndex];

            DataGridViewTextButtonCell cell = row.Cells[e.ColumnIndex] as DataGridViewTextButtonCell;

            if (cell != null)
            {
                //
                // Not efficient doing this all the time - this is currently easiest way to show TextWithButton on desired cells
                cell.ShowButton = (row.Tag is ExportObjectType || row.Tag is ExportMaterial);
            }

        }

        //
        // Returns true if data is valid, returns false if something is wrong on the form
        private bool VerifyFormData()
        {
            //
            bool anyCategoryChecked = false;
            // Any row with Export checked, at any level, satisfies the check. Null values count as
            // unchecked, and the scan stops at the first checked row.
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                if (row.Cells[exportColumn.Index].Value != null && (bool)row.Cells[exportColumn.Index].Value == true)
                {
                    anyCategoryChecked = true;
                    break;
                }
            }
            if (!anyCategoryChecked)
            {
                // On failure the user is told and false is returned, so btnOK_Click leaves
                // DialogResult unset and the dialog stays open.
                MessageBox.Show("Please select at least one category to export.", 
                    "Sigma Revit Integration", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Information);
                return false;
            }

            return true;
    
        }

        /// <summary>
        /// True for object type and material rows only; categories, adjacent elements and untagged
        /// rows give false.
        /// </summary>
        private bool IsObjectTypeOrElementAtRow(DataGridViewRow row)
        {
            object tag = row.Tag;

            if (tag is ExportObjectType) return true;
            if (tag is ExportMaterial) return true;

            return false;
        }

        /// <summary>
        /// Closes the dialog with OK only after VerifyFormData passes; the configuration itself is
        /// not changed here.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            //
            bool success = VerifyFormData();

            if (success)
                DialogResult = DialogResult.OK;
        }
        #endregion

        /// <summary>
        /// Global configuration to be updated with user selections
        /// </summary>
        private ExportConfiguration.ExportConfiguration _config = null;

        /// <summary>
        /// The filter button and Enter in the filter box both run the same Search on the current
        /// text.
        /// </summary>
        private void btnFilter_Click(object sender, EventArgs e)
        {
            Search(txtFilter.Text);
        }

        /// <summary>
        /// Recurses to the root first and expands on the way back down, so every ancestor is
        /// expanded before the node itself. A null node does nothing.
        /// </summary>
        private void ExpandNodeRecursivelyFromTop(TreeGridNode node)
        {
            if(node == null)
                return;

            ExpandNodeRecursivelyFromTop(node.Parent);
            node.Expand();

        }

        private void Search(string searchFor)
        {
            System.Text.RegularExpressions.Regex findRegex;
            try
            {
                // The filter text is used as a case-insensitive regular expression. An invalid
                // pattern throws ArgumentException, and the search returns without changing any
                // row.
                findRegex = new System.Text.RegularExpressions.Regex(searchFor, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
            }
            catch (ArgumentException)
            {
                return;
            }

            // GetAllGridRows lists parents before their children. A parent that does not match is
            // therefore hidden first and then shown again when one of its descendants matches.
            List<TreeGridNode> allRows = GetAllGridRows();
            _searching = true;

            //
            // Show matching rows together with their parents
            foreach (TreeGridNode row in allRows)
            {
                // A row with no title is matched against an empty string.
                string gridCellValue = row.Cells[treeColumn.Index].Value == null ? "" : (string)row.Cells[treeColumn.Index].Value;
                if (!findRegex.IsMatch(gridCellValue))
                {
                    row.Visible = false;
                    continue;
                }

                

                // A match makes the row and all its ancestors visible. Example: searching brick
                // hides Category: Walls and Type: Basic Wall, then Material: Brick matches and the
                // walk up shows both again. With non-empty text, each node on that path is also
                // expanded from the root down. An empty pattern matches every row, so all rows are
                // shown without expanding anything.
                for (TreeGridNode walkNode = row; walkNode != null; walkNode = walkNode.Parent)
                {
                    walkNode.Visible = true;
                    if (!String.IsNullOrEmpty(searchFor))
                        ExpandNodeRecursivelyFromTop(walkNode);
                }
            }
            _searching = false;
        }

        /// <summary>
        /// Collects every node, including collapsed and hidden ones, in depth-first pre-order: each
        /// category, then its object types, each followed by its materials and adjacent elements.
        /// </summary>
        private List<TreeGridNode> GetAllGridRows()
        {
            List<TreeGridNode> rows = new List<TreeGridNode>();

            GetAllGridRowsRecursively(rows, treeGridView1.Nodes);

            return rows;
        }

        private void GetAllGridRowsRecursively(List<TreeGridNode> rows, TreeGridNodeCollection nodes)
        {
            foreach(TreeGridNode childNode in nodes)
            {
                rows.Add(childNode);
                GetAllGridRowsRecursively(rows, childNode.Nodes);
            }
        }

        /// <summary>
        /// Only direct children are made visible; deeper descendants keep their visibility until
        /// their own parent is expanded.
        /// </summary>
        private void treeGridView1_NodeExpanding(object sender, ExpandingEventArgs e)
        {
            //
            // Make all children visible
            if (_searching)
                return;
            foreach (TreeGridNode childNode in e.Node.Nodes)
            {
                // Expanding a node outside Search shows all its children again, undoing filter
                // hiding for that branch.
                childNode.Visible = true;
            }
        }

        private void txtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            //
            // If user presses enter call search method
            if(e.KeyCode == Keys.Return)
            {
                Search(txtFilter.Text);

                //
                // Prevent sending more key strokes to the control
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks Export on every object type row in all categories, leaving categories, materials
        /// and adjacent elements as they are. A collapsed category that is attached to the grid is
        /// expanded so the change is visible.
        /// </summary>
        private void menuSelectAllObjectTypes_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode row in GetAllGridRows())
            {
                object rowDataObject = row.Tag;

                if (rowDataObject is ExportObjectType)
                {

                    DataGridViewCheckBoxCell cell = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;

                    if (cell != null)
                    {
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                            row.Parent.Expand();

                        cell.Value = true;
                    }
                }
            }
        }

        private void btnTools_Click(object sender, EventArgs e)
        {
            contextMenuTools.Show(btnTools, 0, btnTools.Height);
        }

        /// <summary>
        /// Like the previous handler but also checks materials; adjacent elements are not included.
        /// A collapsed parent category or object type is expanded before its child is checked.
        /// </summary>
        private void menuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode row in GetAllGridRows())
            {
                object rowDataObject = row.Tag;

                if (rowDataObject is ExportObjectType || rowDataObject is ExportMaterial)
                {

                    DataGridViewCheckBoxCell cell = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;

                    if (cell != null)
                    {
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                            row.Parent.Expand();

                        cell.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the category of the current row, whatever level that row is on. It checks the
        /// category and its object types without going down to materials.
        /// </summary>
        private void categoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeGridNode categoryNode = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(categoryNode, true, false);
        }

        /// <summary>
        /// Recursive variant: the category, all its object types and all their materials end up
        /// checked, while adjacent elements are skipped.
        /// </summary>
        private void categoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeGridNode categoryNode = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(categoryNode, true, true);
        }

        /// <summary>
        /// Sets Export on node, then walks its direct children, skipping any that are not object
        /// types or materials. The test on each child cell reduces to this: set the child when
        /// unchecking, or when checking without recursion and the child is an object type. With
        /// recurse true, the recursive call sets the child instead, since it sets its own cell
        /// first.
        /// </summary>
        private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            //
            // There is no need to flip sub-node (if any) because we already know outcome.
            DataGridViewCheckBoxCell cell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
            object nodeDataObject = node.Tag;

            if (cell != null)
            {
                cell.Value = checkValue;
            }

            //
            // Flip all of our grand children
            foreach (TreeGridNode childNode in node.Nodes)
            {
                nodeDataObject = childNode.Tag;

                if (!(nodeDataObject is ExportObjectType || (nodeDataObject is ExportMaterial )))
                    continue;

                cell = childNode.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;

                if (cell != null)
                {
                    // The parent, which is node itself, is expanded only when the child has a
                    // check box cell and the parent is attached and collapsed.
                    if (childNode.Parent != null && childNode.Parent.DataGridView != null && !childNode.Parent.IsExpanded)
                        childNode.Parent.Expand();

                    // Traced cases: checking a category without recursion checks its object types,
                    // and checking an object type without recursion leaves its materials alone.
                    // Unchecking either one clears those direct children. Checking with recursion
                    // reaches every object type and material below through the recursive calls.
                    if (!(recurse || !(nodeDataObject is ExportObjectType)) || !checkValue)
                    {
                        cell.Value = checkValue;
                    }
                }

                // Process grandchildren / recursively go down
                if(recurse)
                    ToggleNodesExportSelection(childNode, checkValue, recurse);
            }
        }

        /// <summary>
        /// Materials and adjacent elements are rejected up front, since their Itemize cell is a
        /// text cell. The node's own cell is set, and with recurse false nothing more happens.
        /// </summary>
        private void ToggleNodesItemizeSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            //
            // Materials and adjacent elements can't be itemized.
            object nodeDataObject = node.Tag;
            if (nodeDataObject is ExportMaterial || nodeDataObject is ExportAdjacentElement) 
                return;


            //
            // There is no need to flip sub-node (if any) because we already know outcome.
            DataGridViewCheckBoxCell cell = node.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;

            if (cell != null)
            {
                cell.Value = checkValue;
            }

            //
            // If we want to do it just for our branch then return now
            if (!recurse)
                return;

            // For an object type, recursion goes up rather than down. Unitemizing it also
            // unitemizes its parent category, without recursion, so the category's Itemize cell is
            // cleared too. Itemizing the type leaves the category as it is.
            if (nodeDataObject is ExportObjectType)
            {

                //
                // We are in object - so we have chance only to unitemize it!
                // But there is some catch:
                if (!checkValue)
                {
                    //
                    // Always unselect also from category/category type!
                    ToggleNodesItemizeSelection(node.Parent, checkValue, false);
                }

            }
            else
            {
                //
                // Flip all of our grand children
                foreach (TreeGridNode childNode in node.Nodes)
                {
                    // For a category, every direct object type child gets the same value, and the
                    // category is expanded first if it is attached and collapsed.
                    nodeDataObject = childNode.Tag;

                    if (!(nodeDataObject is ExportObjectType))
                        continue;

                    cell = childNode.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;

                    if (cell != null)
                    {
                        if (childNode.Parent != null && childNode.Parent.DataGridView != null && !childNode.Parent.IsExpanded)
                            childNode.Parent.Expand();

                        cell.Value = checkValue;
                    }
                }


            }

        }


        /// <summary>
        /// Retrieves category node from the node, in case the function is called from bellow the sctructure, returned node will be parent category node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private TreeGridNode FindCategoryNode(TreeGridNode node)
        {
            // Walks up Parent until it reaches a row tagged ExportCategory; a category row returns
            // itself. The starting row must be a category or lie below one.
            object nodeDataObject = node.Tag;
            while (!(nodeDataObject is ExportCategory))
            {
                node = node.Parent;
                nodeDataObject = node.Tag;
            }

            return node;
        }

        /// <summary>
        /// Clears Export on every row at every level; rows whose Export cell is not a check box are
        /// skipped.
        /// </summary>
        private void menuDeselectAll_Click(object sender, EventArgs e)
        {
            foreach(DataGridViewRow row in GetAllGridRows())
            {
                object rowDataObject = row.Tag;

                DataGridViewCheckBoxCell cell = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;

                if (cell != null)
                    cell.Value = false;
            }
        }

        /// <summary>
        /// Sets Itemize on every category and object type, since materials and adjacent elements
        /// have no Itemize check box.
        /// </summary>
        private void menuItemizeAllObjectTypes_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode row in GetAllGridRows())
            {
                object rowDataObject = row.Tag;

                if (rowDataObject is ExportCategory || rowDataObject is ExportObjectType)
                {

                    DataGridViewCheckBoxCell cell = row.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;

                    if (cell != null)
                    {
                        cell.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Itemizes the current row's category and all its object types through the recursive
        /// category branch of ToggleNodesItemizeSelection.
        /// </summary>
        private void menuItemizeObjectTypeCategories_Click(object sender, EventArgs e)
        {
            TreeGridNode categoryNode = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesItemizeSelection(categoryNode, true, true);
        }

        /// <summary>
        /// Clears Itemize on every category and object type row.
        /// </summary>
        private void menuItemizeNone_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                object rowDataObject = row.Tag;

                if (rowDataObject is ExportCategory || rowDataObject is ExportObjectType)
                {

                    DataGridViewCheckBoxCell cell = row.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;

                    if (cell != null)
                    {
                        cell.Value = false;
                    }
                }
            }
        }

        /// <summary>
        /// The non-recursive expand and collapse items act only on the top-level category nodes;
        /// the recursive ones act on every level.
        /// </summary>
        private void objectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, false);
        }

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
        /// Descendants are collapsed before their parent, so with recursion the whole branch is
        /// left collapsed. With recursion off, only top-level nodes collapse and their children
        /// keep their own expanded state.
        /// </summary>
        private void Collapse(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode childNode in nodes)
            {
                //
                // Collapse grandchildren first
                if (recursive)
                    if (childNode.HasChildren)
                        Collapse(childNode.Nodes, recursive);

                //
                // Collapse only children
                childNode.Collapse();
            }
        }

        /// <summary>
        /// Each parent is expanded before its children, so its children are shown in the grid
        /// before they are expanded themselves. With recursion, every level ends up open, top down.
        /// </summary>
        private void Expand(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode childNode in nodes)
            {
                //
                // Expand only children
                childNode.Expand();

                //
                // Expand grandchildren later
                if(recursive)
                    if (childNode.HasChildren)
                        Expand(childNode.Nodes, recursive);
            }
        }


        #region Component manipulation

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the Tools context menu, which InitializeComponent created with it
            // as its container, so disposing components also disposes that menu.
            if( disposing && (components != null) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardCategoryConfigurationForm));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.lblGroupByHelp = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.treeGridView1 = new AdvancedDataGridView.TreeGridView();
            this.treeColumn = new AdvancedDataGridView.TreeGridColumn();
            this.exportColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.itemizeColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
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
            this.menuItemizeNone = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemizeAllObjectTypes = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemizeObjectTypeCategories = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeGridView1)).BeginInit();
            this.contextMenuTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(356, 545);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(437, 545);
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
            this.pnlTop.Size = new System.Drawing.Size(524, 50);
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
            this.label1.Size = new System.Drawing.Size(469, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Specify which elements and materials from the model are exported based on category" +
    " and type.";
            // 
            // pnlLine
            // 
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLine.Location = new System.Drawing.Point(0, 50);
            this.pnlLine.Margin = new System.Windows.Forms.Padding(0);
            this.pnlLine.Name = "pnlLine";
            this.pnlLine.Size = new System.Drawing.Size(524, 1);
            this.pnlLine.TabIndex = 17;
            // 
            // treeGridView1
            // 
            this.treeGridView1.AllowUserToAddRows = false;
            this.treeGridView1.AllowUserToDeleteRows = false;
            this.treeGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.treeGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.treeColumn,
            this.exportColumn,
            this.itemizeColumn});
            this.treeGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.treeGridView1.ImageList = null;
            this.treeGridView1.Location = new System.Drawing.Point(12, 82);
            this.treeGridView1.MultiSelect = false;
            this.treeGridView1.Name = "treeGridView1";
            this.treeGridView1.RowHeadersVisible = false;
            this.treeGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.treeGridView1.Size = new System.Drawing.Size(500, 457);
            this.treeGridView1.TabIndex = 0;
            this.treeGridView1.NodeExpanding += new AdvancedDataGridView.ExpandingEventHandler(this.treeGridView1_NodeExpanding);
            this.treeGridView1.TextButtonClicked += new AdvancedDataGridView.TextButtonClickedEventHandler(this.treeGridView1_TextButtonClicked);
            this.treeGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.treeGridView1_CellContentClick);
            this.treeGridView1.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.treeGridView1_CellEnter);
            this.treeGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeGridView1_KeyDown);
            // 
            // treeColumn
            // 
            this.treeColumn.DefaultNodeImage = null;
            this.treeColumn.HeaderText = "Objects";
            this.treeColumn.Name = "treeColumn";
            this.treeColumn.ReadOnly = true;
            this.treeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.treeColumn.Width = 380;
            // 
            // exportColumn
            // 
            this.exportColumn.HeaderText = "Export?";
            this.exportColumn.Name = "exportColumn";
            this.exportColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.exportColumn.Width = 50;
            // 
            // itemizeColumn
            // 
            this.itemizeColumn.HeaderText = "Itemize?";
            this.itemizeColumn.Name = "itemizeColumn";
            this.itemizeColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.itemizeColumn.Width = 50;
            // 
            // txtFilter
            // 
            this.txtFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFilter.Location = new System.Drawing.Point(347, 56);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(139, 21);
            this.txtFilter.TabIndex = 20;
            this.txtFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFilter_KeyDown);
            // 
            // btnFilter
            // 
            this.btnFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFilter.Image = ((System.Drawing.Image)(resources.GetObject("btnFilter.Image")));
            this.btnFilter.Location = new System.Drawing.Point(489, 54);
            this.btnFilter.Name = "btnFilter";
            this.btnFilter.Size = new System.Drawing.Size(23, 23);
            this.btnFilter.TabIndex = 21;
            this.btnFilter.UseVisualStyleBackColor = true;
            this.btnFilter.Click += new System.EventHandler(this.btnFilter_Click);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(306, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 19;
            this.label2.Text = "&Filter:";
            // 
            // btnTools
            // 
            this.btnTools.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTools.Image = ((System.Drawing.Image)(resources.GetObject("btnTools.Image")));
            this.btnTools.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnTools.Location = new System.Drawing.Point(12, 54);
            this.btnTools.Name = "btnTools";
            this.btnTools.Size = new System.Drawing.Size(75, 23);
            this.btnTools.TabIndex = 22;
            this.btnTools.Text = "&Tools...";
            this.btnTools.UseVisualStyleBackColor = true;
            this.btnTools.Click += new System.EventHandler(this.btnTools_Click);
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
            this.objectTypesToolStripMenuItem1.Size = new System.Drawing.Size(216, 22);
            this.objectTypesToolStripMenuItem1.Text = "&Object Types";
            this.objectTypesToolStripMenuItem1.Click += new System.EventHandler(this.objectTypesToolStripMenuItem1_Click);
            // 
            // objectTypesAndMaterialsToolStripMenuItem
            // 
            this.objectTypesAndMaterialsToolStripMenuItem.Name = "objectTypesAndMaterialsToolStripMenuItem";
            this.objectTypesAndMaterialsToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.objectTypesAndMaterialsToolStripMenuItem.Text = "Object Types and &Materials";
            this.objectTypesAndMaterialsToolStripMenuItem.Click += new System.EventHandler(this.objectTypesAndMaterialsToolStripMenuItem_Click);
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
            this.objectTypesToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.objectTypesToolStripMenuItem.Text = "&Object Types";
            this.objectTypesToolStripMenuItem.Click += new System.EventHandler(this.objectTypesToolStripMenuItem_Click);
            // 
            // objectTypesMaterialsToolStripMenuItem
            // 
            this.objectTypesMaterialsToolStripMenuItem.Name = "objectTypesMaterialsToolStripMenuItem";
            this.objectTypesMaterialsToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.objectTypesMaterialsToolStripMenuItem.Text = "Object Types and &Materials";
            this.objectTypesMaterialsToolStripMenuItem.Click += new System.EventHandler(this.objectTypesMaterialsToolStripMenuItem_Click);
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
            this.menuSelectAllObjectTypes.Size = new System.Drawing.Size(267, 22);
            this.menuSelectAllObjectTypes.Text = "&Object Types";
            this.menuSelectAllObjectTypes.Click += new System.EventHandler(this.menuSelectAllObjectTypes_Click);
            // 
            // menuSelectAllObjectTypesAndMaterials
            // 
            this.menuSelectAllObjectTypesAndMaterials.Name = "menuSelectAllObjectTypesAndMaterials";
            this.menuSelectAllObjectTypesAndMaterials.Size = new System.Drawing.Size(267, 22);
            this.menuSelectAllObjectTypesAndMaterials.Text = "Object Types and &Materials";
            this.menuSelectAllObjectTypesAndMaterials.Click += new System.EventHandler(this.menuSelectAllObjectTypesAndMaterials_Click);
            // 
            // categoryObjectTypesToolStripMenuItem
            // 
            this.categoryObjectTypesToolStripMenuItem.Name = "categoryObjectTypesToolStripMenuItem";
            this.categoryObjectTypesToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            this.categoryObjectTypesToolStripMenuItem.Text = "&Category Object Types";
            this.categoryObjectTypesToolStripMenuItem.Click += new System.EventHandler(this.categoryObjectTypesToolStripMenuItem_Click);
            // 
            // categoryObjectTypesAndMaterialsToolStripMenuItem
            // 
            this.categoryObjectTypesAndMaterialsToolStripMenuItem.Name = "categoryObjectTypesAndMaterialsToolStripMenuItem";
            this.categoryObjectTypesAndMaterialsToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            this.categoryObjectTypesAndMaterialsToolStripMenuItem.Text = "Category Object Types and M&aterials";
            this.categoryObjectTypesAndMaterialsToolStripMenuItem.Click += new System.EventHandler(this.categoryObjectTypesAndMaterialsToolStripMenuItem_Click);
            // 
            // menuDeselectAll
            // 
            this.menuDeselectAll.Name = "menuDeselectAll";
            this.menuDeselectAll.Size = new System.Drawing.Size(142, 22);
            this.menuDeselectAll.Text = "&Deselect All";
            this.menuDeselectAll.Click += new System.EventHandler(this.menuDeselectAll_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(139, 6);
            // 
            // menuItemizeAll
            // 
            this.menuItemizeAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemizeAllObjectTypes,
            this.menuItemizeObjectTypeCategories});
            this.menuItemizeAll.Name = "menuItemizeAll";
            this.menuItemizeAll.Size = new System.Drawing.Size(142, 22);
            this.menuItemizeAll.Text = "&Itemize all";
            // 
            // menuItemizeNone
            // 
            this.menuItemizeNone.Name = "menuItemizeNone";
            this.menuItemizeNone.Size = new System.Drawing.Size(142, 22);
            this.menuItemizeNone.Text = "Itemize &none";
            this.menuItemizeNone.Click += new System.EventHandler(this.menuItemizeNone_Click);
            // 
            // menuItemizeAllObjectTypes
            // 
            this.menuItemizeAllObjectTypes.Name = "menuItemizeAllObjectTypes";
            this.menuItemizeAllObjectTypes.Size = new System.Drawing.Size(193, 22);
            this.menuItemizeAllObjectTypes.Text = "&Object Types";
            this.menuItemizeAllObjectTypes.Click += new System.EventHandler(this.menuItemizeAllObjectTypes_Click);
            // 
            // menuItemizeObjectTypeCategories
            // 
            this.menuItemizeObjectTypeCategories.Name = "menuItemizeObjectTypeCategories";
            this.menuItemizeObjectTypeCategories.Size = new System.Drawing.Size(193, 22);
            this.menuItemizeObjectTypeCategories.Text = "&Category Object Types";
            this.menuItemizeObjectTypeCategories.Click += new System.EventHandler(this.menuItemizeObjectTypeCategories_Click);
            // 
            // WizardCategoryConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(524, 580);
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


        #endregion

        /// <summary>
        /// Has three columns: treeColumn holds the titles, and exportColumn and itemizeColumn hold
        /// the check boxes. EditMode is EditProgrammatically, so only the code in this form changes
        /// cell values.
        /// </summary>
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
        private TreeGridColumn treeColumn;
        private DataGridViewCheckBoxColumn exportColumn;
        private DataGridViewCheckBoxColumn itemizeColumn;
        /// <summary>
        /// Shown just below btnTools by btnTools_Click; holds the collapse, expand, select,
        /// deselect and itemize items.
        /// </summary>
        private ContextMenuStrip contextMenuTools;
        private ToolStripMenuItem menuSelectAll;
        private ToolStripMenuItem menuDeselectAll;
        private ToolStripMenuItem menuSelectAllObjectTypes;
        private ToolStripMenuItem menuSelectAllObjectTypesAndMaterials;
        private ToolStripMenuItem menuCollapseAll;
        private ToolStripMenuItem menuExpandAll;
        private ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Both items carry the caption Object Types: objectTypesToolStripMenuItem1 sits under
        /// Collapse All and collapses, while objectTypesToolStripMenuItem sits under Expand All and
        /// expands.
        /// </summary>
        private ToolStripMenuItem objectTypesToolStripMenuItem1;
        private ToolStripMenuItem objectTypesAndMaterialsToolStripMenuItem;
        private ToolStripMenuItem objectTypesToolStripMenuItem;
        private ToolStripMenuItem objectTypesMaterialsToolStripMenuItem;
        private ToolStripMenuItem categoryObjectTypesToolStripMenuItem;
        private ToolStripMenuItem categoryObjectTypesAndMaterialsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuItemizeAll;
        private ToolStripMenuItem menuItemizeAllObjectTypes;
        private ToolStripMenuItem menuItemizeObjectTypeCategories;
        private ToolStripMenuItem menuItemizeNone;

    }
}
