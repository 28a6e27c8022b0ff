/*
 * Shows an export configuration as an editable three-level tree in a dialog: categories at the
 * top, their object types below, and materials and adjacent elements under each type. Each row
 * carries its configuration object in Tag and has Export and Itemize checkboxes. The constructor
 * builds the tree from the configuration, and checkbox clicks and the Tools menu then change only
 * grid cells, cascading checks between parents and children. The filter box hides rows whose label
 * fails a regular expression. OK closes the dialog only when some row is marked for export, and
 * UpdateConfigurationFromForm later copies the cells back into the tagged objects, resetting the
 * Sigma file settings when an itemize flag changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using AdvancedDataGridView;

using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2018.SigmaWizard
{
	public class WizardCategoryConfigurationForm : Form
	{
		#region Private Members

		private TreeGridView treeGridView1;
		private Button btnOK;
		private Button btnCancel;

		/// <summary>
		/// Configuration the grid was built from. UpdateConfigurationFromForm has a parameter with
		/// the same name, so inside that method the parameter, not this field, is the one updated.
		/// </summary>
		private ExportConfiguration.ExportConfiguration _config = null;
		private IExportConfigurationData _exportConfigurationData = null;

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
		/// <summary>
		/// Row labels are read both from Cells[0] and by the column name "treeColumn", so this
		/// column must stay first and keep its name; the two checkbox columns are always addressed
		/// through their Index.
		/// </summary>
		private TreeGridColumn treeColumn;
		private DataGridViewCheckBoxColumn exportColumn;
		private DataGridViewCheckBoxColumn itemizeColumn;

		private VerifyCategoryConfigurationForm _verifyForm = null;
		private System.ComponentModel.IContainer components = null;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem menuItemizeAll;
		private ToolStripMenuItem menuItemizeAllObjectTypes;
		private ToolStripMenuItem menuItemizeObjectTypeCategories;
		private ToolStripMenuItem menuItemizeNone;

		#endregion // Private Members

		#region Construction

		/// <summary>
		/// Throws ArgumentNullException when either argument is null; on success the grid already
		/// reflects config when the constructor returns.
		/// </summary>
		public WizardCategoryConfigurationForm(ExportConfiguration.ExportConfiguration config, IExportConfigurationData exportConfigurationData)
		{
			// Runs before the fill because PopulateFormFromConfig reads exportColumn.Index and
			// itemizeColumn.Index from the columns created here.
			InitializeComponent();

			if (config == null)
				throw new ArgumentNullException("config");
			if (exportConfigurationData == null)
				throw new ArgumentNullException("exportConfigurationData");

			_config = config;
			_exportConfigurationData = exportConfigurationData;

			PopulateFormFromConfig(config);
		}

		/// <summary>
		/// Populates the data grid from the config.
		/// </summary>
		/// <param name="config"></param>
		private void PopulateFormFromConfig(ExportConfiguration.ExportConfiguration config)
		{
			if (config == null)
				return;

			// Clearing first lets a repeated call rebuild the tree rather than append a second
			// copy of every category.
			this.treeGridView1.Rows.Clear();

			foreach (ExportCategory category in config.Categories.Values)
			{
				string catLabel = string.Format("Category: {0}", category.Name);

				// Find a good row for insertion (sorted by name)
				int insertIndex;
				// Linear insertion sort on the label with an invariant, case-insensitive
				// comparison: the loop stops at the first level-1 node whose label sorts after the
				// new one, or runs to Nodes.Count to append. Example: with "Category: Doors" and
				// "Category: Walls" present, "Category: floors" sorts after Doors and before
				// Walls, so it is inserted at index 1.
				for (insertIndex = 0; insertIndex < treeGridView1.Nodes.Count; insertIndex++)
				{
					if (treeGridView1.Nodes[insertIndex].Level != 1)
						continue;

					string curNodeLabel = (string)treeGridView1.Nodes[insertIndex].Cells[0].Value;
					int rv = string.Compare(catLabel, curNodeLabel, StringComparison.InvariantCultureIgnoreCase);
					if (rv < 0)
						break;
				}

				TreeGridNode categoryRow = new TreeGridNode();
				this.treeGridView1.Nodes.Insert(insertIndex, categoryRow);
				categoryRow.Cells[0].Value = catLabel;
				categoryRow.Cells[this.exportColumn.Index].Value = category.Export;
				categoryRow.Cells[this.itemizeColumn.Index].Value = category.Itemize;
				// Every row's Tag holds its configuration object; all later handlers decide a
				// row's kind (category, object type, material, adjacent element) from the Tag's
				// type, not from its level or label.
				categoryRow.Tag = category;
				categoryRow.DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;

				foreach (ExportObjectType ot in category.ObjectTypes.Values)
				{
					TreeGridNode typeRow = categoryRow.Nodes.Add(new object[]{ 
															string.Format("Type: {0}", ot.Name), 
															ot.Export,
															ot.Itemize});
					typeRow.Tag = ot;

					// A category is expanded as soon as one of its object types is exported, and a
					// type as soon as one of its materials or adjacent elements is; the
					// DataGridView check limits this to rows already attached to the grid.
					if (ot.Export)
						if (categoryRow.DataGridView != null)
							categoryRow.Expand();

					foreach (ExportMaterial mat in ot.Materials.Values)
					{
						TreeGridNode matRow = typeRow.Nodes.Add(new object[]{ 
															string.Format("Material: {0}", mat.Name), 
															mat.Export,
															null });
						// Default itemize to false if not configured yet.
						matRow.Cells[this.itemizeColumn.Index].Value = false;
						// The itemize checkbox cell is replaced by an empty text cell, so material
						// rows show no checkbox; the "as DataGridViewCheckBoxCell" casts in the
						// itemize code then yield null for these rows and skip them.
						matRow.Cells[this.itemizeColumn.Index] = new DataGridViewTextBoxCell();
						matRow.Cells[this.itemizeColumn.Index].Value = "";
						matRow.Tag = mat;

						if (mat.Export)
							if (typeRow.DataGridView != null)
								typeRow.Expand();
					}

					foreach (ExportAdjacentElement elem in ot.AdjacentElements.Values)
					{
						TreeGridNode elemRow = typeRow.Nodes.Add(new object[]{
															string.Format("Adjacent: {0}", elem.Name),
															elem.Export,
															null});
						// Default itemize to false if not configured yet.
						elemRow.Cells[this.itemizeColumn.Index].Value = false;
						// Same replacement as for materials, so adjacent-element rows have no
						// itemize checkbox either.
						elemRow.Cells[this.itemizeColumn.Index] = new DataGridViewTextBoxCell();
						elemRow.Cells[this.itemizeColumn.Index].Value = "";
						elemRow.Tag = elem;

						if (elem.Export)
							if (typeRow.DataGridView != null) typeRow.Expand();
					}
				}
			}
		}

		#endregion // Construction

		#region GUI Event Handlers

		/// <summary>
		/// Space in the label column toggles the current row between expanded and collapsed, since
		/// expandOnly is false.
		/// </summary>
		private void treeGridView1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Space &&
				treeGridView1.CurrentCell.ColumnIndex == 0)
				ExpandCollapseGridNode(treeGridView1.CurrentRow.RowIndex, false);
		}

		private void treeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			TreeGridNode currentRow = treeGridView1.Rows[e.RowIndex] as TreeGridNode;
			if (currentRow != null)
			{
				if (e.ColumnIndex == exportColumn.Index)
				{
					DataGridViewCheckBoxCell cb = currentRow.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
					// The new state is the inverse of the stored value, with null treated as
					// unchecked, so a click on an unchecked box passes true. Export clicks do not
					// recurse: checking also checks direct object type children, while unchecking
					// clears direct object type and material children.
					if (cb != null)
						ToggleNodesExportSelection(currentRow, ((cb.Value == null) || (!(bool)cb.Value)), false);
				}
				else if (e.ColumnIndex == itemizeColumn.Index)
				{
					DataGridViewCheckBoxCell cb = currentRow.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
					// Itemize clicks pass recurse true, so a category updates its object types and
					// unchecking a type also clears its category; on material and adjacent rows
					// the cell is a text cell and the cast yields null.
					if (cb != null)
						ToggleNodesItemizeSelection(currentRow, (cb.Value == null || !(bool)cb.Value), true);
				}
			}
		}

		/// <summary>
		/// Expands or collapses the node on the passed row index.
		/// </summary>
		/// <param name="rowIndex">Row index to perform action on.</param>
		/// <param name="expandOnly">Just expand this row.</param>
		/// <returns>Whether or not the row index has been found</returns>
		private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly)
		{
			return ExpandCollapseGridNode(treeGridView1.Nodes, rowIndex, expandOnly);
		}

		/// <summary>
		/// Depth-first search over every node, expanded or not, for the one whose RowIndex matches.
		/// The first match is expanded when expandOnly is true or it was collapsed, otherwise
		/// collapsed, and returning true stops the search; false means no node matched.
		/// </summary>
		private bool ExpandCollapseGridNode(TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
		{
			for (int i = 0; i < nodes.Count; i++)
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

				bool rv = ExpandCollapseGridNode(node.Nodes, rowIndex, expandOnly);
				if (rv)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Copies the grid back into the configuration objects held in each row's Tag, at every
		/// level including collapsed and filtered-out rows. Category and object type cells are cast
		/// straight to bool, so they must hold bool values, as PopulateFormFromConfig and the menus
		/// leave them; materials and adjacent elements only write Export.
		/// </summary>
		internal void UpdateConfigurationFromForm(ExportConfiguration.ExportConfiguration _config)
		{
			_config.ExportAllCategories = false;

			foreach (DataGridViewRow gridRow in GetAllGridRows())
			{
				object rowData = gridRow.Tag;
				ExportCategory category = rowData as ExportCategory;
				if (category != null)
				{
					category.Export = (bool)gridRow.Cells[exportColumn.Index].Value;
					bool itemizeInDifferentColumns = (bool)gridRow.Cells[itemizeColumn.Index].Value;
					if (category.Itemize != itemizeInDifferentColumns)
					{
						category.Itemize = itemizeInDifferentColumns;

						// An itemize change at category or object type level empties SigmaFileName
						// and clears UpdateSigmaFile; rows whose itemize flag is unchanged leave
						// both settings as they were.
						if (_config.UpdateSigmaFile)
						{
							_config.SigmaFileName = string.Empty;
							_config.UpdateSigmaFile = false;
						}
					}
				}

				ExportObjectType objectType = rowData as ExportObjectType;
				if (objectType != null)
				{
					objectType.Export = (bool)gridRow.Cells[exportColumn.Index].Value;
					bool itemizeInDifferentColumns = (bool)gridRow.Cells[itemizeColumn.Index].Value;
					if (objectType.Itemize != itemizeInDifferentColumns)
					{
						objectType.Itemize = itemizeInDifferentColumns;

						if (_config.UpdateSigmaFile)
						{
							_config.SigmaFileName = string.Empty;
							_config.UpdateSigmaFile = false;
						}
					}
				}

				ExportMaterial material = rowData as ExportMaterial;
				if (material != null)
				{
					material.Export = (bool)gridRow.Cells[exportColumn.Index].Value;
				}

				ExportAdjacentElement adjacent = rowData as ExportAdjacentElement;
				if (adjacent != null)
				{
					adjacent.Export = (bool)gridRow.Cells[exportColumn.Index].Value;
				}
			}
		}

		private void treeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e)
		{
		}

		/// <summary>
		/// When the entered cell is a text-button cell, its button is shown only on object type and
		/// material rows and hidden on all others.
		/// </summary>
		private void treeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
		{
			DataGridViewRow row = treeGridView1.Rows[e.RowIndex];
			DataGridViewTextButtonCell cell = row.Cells[e.ColumnIndex] as DataGridViewTextButtonCell;
			if (cell != null)
				cell.ShowButton = ((row.Tag is ExportObjectType) || (row.Tag is ExportMaterial));
		}

		/// <summary>
		/// btnOK has no DialogResult of its own, so the dialog closes only when this assignment
		/// runs after a passing check.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			if (VerifyFormData())
				DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Any checked export cell at any level passes, including a lone material or
		/// adjacent-element row; null cells count as unchecked, and the loop stops at the first
		/// checked row.
		/// </summary>
		private bool VerifyFormData()
		{
			bool bHaveEnabledAtLeastOneCategory = false;
			foreach (DataGridViewRow gridRow in GetAllGridRows())
			{
				if (gridRow.Cells[exportColumn.Index].Value != null &&
					(bool)gridRow.Cells[exportColumn.Index].Value)
				{
					bHaveEnabledAtLeastOneCategory = true;
					break;
				}
			}

			if (!bHaveEnabledAtLeastOneCategory)
			{
				MessageBox.Show("Please select at least one category to export.",
					"Sigma Revit Integration",
					MessageBoxButtons.OK,
					MessageBoxIcon.Asterisk);
				return false;
			}

			return true;
		}

		private bool IsObjectTypeOrElementAtRow(DataGridViewRow row)
		{
			object rowData = row.Tag;
			return ((rowData is ExportObjectType) || (rowData is ExportMaterial));
		}

		private void btnFilter_Click(object sender, EventArgs e)
		{
			Search(txtFilter.Text);
		}

		/// <summary>
		/// Recurses to the topmost ancestor first, so expansion runs top-down with ancestors
		/// expanded before the node itself; climbing stops where Parent is null.
		/// </summary>
		private void ExpandNodeRecursivelyFromTop(TreeGridNode node)
		{
			if (node == null)
				return;

			ExpandNodeRecursivelyFromTop(node.Parent);
			node.Expand();
		}

		private void Search(string searchFor)
		{
			// The filter text is a case-insensitive regular expression, so an invalid pattern such
			// as "(" leaves the rows as they are. An empty filter matches every row: all rows are
			// shown again and nothing is expanded.
			Regex re;
			try
			{
				re = new Regex(searchFor, RegexOptions.IgnoreCase | RegexOptions.Compiled);
			}
			catch (ArgumentException)
			{
				return;
			}
			// Rows come in pre-order, parent before children, so a parent hidden for not matching
			// is made visible again when a later descendant matches. Example: with pattern
			// "brick", "Category: Walls" is hidden, then "Material: Brick" matches, and it, its
			// type row and the category are shown and expanded, while non-matching siblings stay
			// hidden.
			List<TreeGridNode> rows = GetAllGridRows();
			foreach (TreeGridNode node in rows)
			{
				string cellText = node.Cells["treeColumn"].Value == null ? "" : (string)node.Cells["treeColumn"].Value;
				if (!re.IsMatch(cellText))
				{
					// hide since its name does not match
					node.Visible = false;
				}
				else
				{
					// show this node since its name does match
					for (TreeGridNode n = node; n != null; n = n.Parent)
					{
						n.Visible = true;
						if (!string.IsNullOrEmpty(searchFor))
							ExpandNodeRecursivelyFromTop(n);
					}
				}
			}
		}

		/// <summary>
		/// Flattens the whole tree in pre-order, including children of collapsed nodes, so
		/// filtering, verification, saving and the bulk menu actions reach every row.
		/// </summary>
		private List<TreeGridNode> GetAllGridRows()
		{
			List<TreeGridNode> rows = new List<TreeGridNode>();
			GetAllGridRowsRecursively(rows, treeGridView1.Nodes);
			return rows;
		}

		private void GetAllGridRowsRecursively(List<TreeGridNode> rows, TreeGridNodeCollection nodes)
		{
			foreach (TreeGridNode node in nodes)
			{
				rows.Add(node);

				GetAllGridRowsRecursively(rows, node.Nodes);
			}
		}

		/// <summary>
		/// Rows hidden by an earlier filter reappear when their parent is opened.
		/// </summary>
		private void treeGridView1_NodeExpanding(object sender, ExpandingEventArgs e)
		{
			foreach (TreeGridNode node in e.Node.Nodes)
			{
				// set child nodes to visible since the parent is visible now
				node.Visible = true;
			}
		}

		private void txtFilter_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter runs the same search as the filter button; marking the key handled stops
			// further processing of it.
			if (e.KeyCode == Keys.Return)
			{
				Search(txtFilter.Text);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Checks Export on every object type row, expanding its category first if it is collapsed,
		/// and leaves category, material and adjacent rows unchanged; the next handler does the
		/// same for material rows as well.
		/// </summary>
		private void menuSelectAllObjectTypes_Click(object sender, EventArgs e)
		{
			foreach (TreeGridNode node in GetAllGridRows())
			{
				object rowData = node.Tag;

				if (rowData is ExportObjectType)
				{
					DataGridViewCheckBoxCell cb = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
					if (cb != null)
					{
						if (node.Parent != null &&
							node.Parent.DataGridView != null &&
							!node.Parent.IsExpanded)
							node.Parent.Expand();

						cb.Value = true;
					}
				}
			}
		}

		/// <summary>
		/// Opens the Tools menu directly below the button.
		/// </summary>
		private void btnTools_Click(object sender, EventArgs e)
		{
			contextMenuTools.Show(btnTools, 0, btnTools.Height);

		}

		private void menuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
		{
			foreach (TreeGridNode node in GetAllGridRows())
			{
				object rowData = node.Tag;

				if (rowData is ExportObjectType ||
					rowData is ExportMaterial)
				{
					DataGridViewCheckBoxCell cb = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
					if (cb != null)
					{
						if (node.Parent != null &&
							node.Parent.DataGridView != null &&
							!node.Parent.IsExpanded)
							node.Parent.Expand();

						cb.Value = true;
					}
				}
			}
		}

		/// <summary>
		/// Both handlers start from the category above the current row: this one checks the
		/// category and its object types, the next one also recurses into materials.
		/// </summary>
		private void categoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Get category node.
			TreeGridNode catNode = FindCategoryNode(treeGridView1.CurrentRow);
			ToggleNodesExportSelection(catNode, true, false);
		}

		private void categoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeGridNode catNode = FindCategoryNode(treeGridView1.CurrentRow);
			ToggleNodesExportSelection(catNode, true, true);
		}

		/// <summary>
		/// Sets the node's own export cell, then visits its object type and material children;
		/// adjacent-element children are never touched. Example: unchecking a type clears all its
		/// material rows, while checking a type without recursion leaves them as they are.
		/// </summary>
		private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse)
		{
			DataGridViewCheckBoxCell cb = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
			object rowData = node.Tag;
			if (cb != null)
			{
				cb.Value = checkValue;
			}

			foreach (TreeGridNode child in node.Nodes)
			{
				rowData = child.Tag;

				if ((rowData is ExportObjectType) ||
					(rowData is ExportMaterial))
				{
					cb = child.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
					if (cb != null)
					{
						// Needed so that events fire.
						if (child.Parent != null &&
							child.Parent.DataGridView != null &&
							!child.Parent.IsExpanded)
							child.Parent.Expand();

						// Unchecking applies to every child; checking without recursion
						// only applies to object types.
						if (!(recurse ||
							!(rowData is ExportObjectType)) ||
							!checkValue)
						{
							cb.Value = checkValue;
						}
					}
					// With recurse and checkValue both true the condition above skips the child,
					// but this call sets the child's own cell at its start and goes on to its
					// children, so a category, its types and their materials all end up checked.
					if (recurse)
						ToggleNodesExportSelection(child, checkValue, recurse);
				}
			}
		}

		/// <summary>
		/// Toggles itemization of object types.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="checkValue"></param>
		/// <param name="recurse">When true, also updates the parent category or the child object types.</param>
		private void ToggleNodesItemizeSelection(TreeGridNode node, bool checkValue, bool recurse)
		{
			// Example: unchecking a type's itemize box clears the type and, with recurse, its
			// parent category, while the category's other types keep their values; checking a type
			// leaves the category as it is.
			object rowData = node.Tag;
			DataGridViewCheckBoxCell cb;

			// Materials and adjacent elements have no itemization.
			if (rowData is ExportMaterial || rowData is ExportAdjacentElement)
				return;

			// For categories and object types update this row.
			cb = node.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
			if (cb != null)
			{
				cb.Value = checkValue;
			}

			// and recurse up and down the tree.
			if (!recurse)
				return;

			// When unchecking an object type's itemization, also turn
			// off the itemization of its parent category.
			if (rowData is ExportObjectType)
			{
				if (!checkValue)
				{
					ToggleNodesItemizeSelection(node.Parent, checkValue, false);
				}
			}
			else
			{
				// When we toggle a category's itemization apply the same
				// value to all its child object types.
				// We don't recurse materials or adjacent elements.

				foreach (TreeGridNode child in node.Nodes)
				{
					rowData = child.Tag;

					// Only object type children change. The upward call on the category passes
					// recurse false and returns before this loop, so unchecking one type never
					// reaches its siblings.
					if (rowData is ExportObjectType)
					{
						// Mark object type
						cb = child.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
						if (cb != null)
						{
							// Needed so that CellValueChanged events fire.
							if (child.Parent != null &&
								child.Parent.DataGridView != null &&
								!child.Parent.IsExpanded)
								child.Parent.Expand();
							cb.Value = checkValue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Traverses up the node tree until it hits a node that holds an ExportCategory instance in its tag property.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private TreeGridNode FindCategoryNode(TreeGridNode node)
		{
			// Traverse up until we hit a category (root - not handled).
			for (object nodeData = node.Tag;
				!(nodeData is ExportCategory);
				nodeData = node.Tag)
			{
				// Climbs through Parent until a node tagged with an ExportCategory is reached; a
				// category row returns itself.
				node = node.Parent;
			}

			return node;
		}

		/// <summary>
		/// Clears Export on every row at every level, without expanding anything.
		/// </summary>
		private void menuDeselectAll_Click(object sender, EventArgs e)
		{
			foreach (DataGridViewRow gridRow in GetAllGridRows())
			{
				object rowData = gridRow.Tag;

				DataGridViewCheckBoxCell cb = gridRow.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
				if (cb != null)
					cb.Value = false;
			}
		}

		/// <summary>
		/// Checks Itemize on every category and object type row; material and adjacent rows hold
		/// text cells and are excluded by the type check as well.
		/// </summary>
		private void menuItemizeAllObjectTypes_Click(object sender, EventArgs e)
		{
			foreach (TreeGridNode node in GetAllGridRows())
			{
				object rowData = node.Tag;

				if (rowData is ExportCategory ||
					rowData is ExportObjectType)
				{
					DataGridViewCheckBoxCell cb = node.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
					if (cb != null)
					{
						cb.Value = true;
					}
				}
			}
		}

		/// <summary>
		/// Itemizes the category above the current row and all of its object types.
		/// </summary>
		private void menuItemizeObjectTypeCategories_Click(object sender, EventArgs e)
		{
			// Get category node.
			TreeGridNode catNode = FindCategoryNode(treeGridView1.CurrentRow);
			ToggleNodesItemizeSelection(catNode, true, true);
		}

		/// <summary>
		/// Clears Itemize on every category and object type row.
		/// </summary>
		private void menuItemizeNone_Click(object sender, EventArgs e)
		{
			foreach (DataGridViewRow gridRow in GetAllGridRows())
			{
				object rowData = gridRow.Tag;

				if (rowData is ExportCategory ||
					rowData is ExportObjectType)
				{
					DataGridViewCheckBoxCell cb = gridRow.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
					if (cb != null)
					{
						cb.Value = false;
					}
				}
			}
		}

		/// <summary>
		/// These four handlers back the Expand All and Collapse All submenus: "Object Types" acts
		/// on top-level category nodes only, and "Object Types and Materials" recurses through
		/// every level.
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
		/// Collapses descendants before the node itself, so a later expand of this node finds its
		/// children collapsed too.
		/// </summary>
		private void Collapse(TreeGridNodeCollection nodes, bool recursive)
		{
			foreach (TreeGridNode child in nodes)
			{
				if (recursive && child.HasChildren)
					Collapse(child.Nodes, true);

				child.Collapse();
			}
		}

		/// <summary>
		/// Expands each node before descending into it, so parents open before their children.
		/// </summary>
		private void Expand(TreeGridNodeCollection nodes, bool recursive)
		{
			foreach (TreeGridNode child in nodes)
			{
				child.Expand();

				if (recursive && child.HasChildren)
					Expand(child.Nodes, true);
			}
		}

		#endregion // GUI Event Handlers

		#region Cleanup

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls and the Tools menu. The grid uses EditProgrammatically and its
		/// checkbox cells are written by the click and menu handlers above; btnCancel carries
		/// DialogResult.Cancel while btnOK has none, which leaves closing on OK to btnOK_Click.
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
	}
}
