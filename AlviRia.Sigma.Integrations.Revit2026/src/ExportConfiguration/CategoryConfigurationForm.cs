/*
 * Fills a tree grid from an ExportConfiguration and lets the user edit export flags, codes,
 * quantity fields, units and grouping for each category, object type, material and adjacent
 * element. PopulateFormFromConfig builds category rows with type rows under them, and material and
 * adjacent rows under each type. Each row keeps its model object in Tag, and every handler
 * branches on that Tag's type. Lookup dialogs are filled from the row's available parameters or
 * from IExportConfigurationData and write only into cells. GetAllGridRows gives the pre-order row
 * list that selection, filter, verification and the export-to-model pass all walk.
 * GetCategoryConfigLines and GotoLine are internal and give a flat, node-linked view of the rows
 * for the verify window, which is handed this form.
 */
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2026.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2026.Grouping;
using ExpandableGridView;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration {
    /// <summary>
    /// Dialog that edits export settings for each category, object type, material and adjacent
    /// element, one tree-grid row per item with the item in its Tag. Most edits stay in the cells
    /// until UpdateConfigurationFromForm runs; grouping toggles, default groupings and the
    /// hide-text option change the configuration at once.
    /// </summary>
    public class CategoryConfigurationForm : System.Windows.Forms.Form {
        /// <summary>
        /// The configuration being edited. Grouping handlers change it directly, and
        /// VerifyToolStripMenuItem_Click and the lookups read its cost reference parameter and
        /// categories.
        /// </summary>
        private readonly ExportConfiguration _config;
        /// <summary>
        /// Supplies the code/keynote lookup dialogs and the Sigma lookup file name for the verify
        /// window; the constructor rejects null.
        /// </summary>
        private readonly IExportConfigurationData _exportConfigurationData;
        /// <summary>
        /// Modeless verify window, created on first use and replaced only once it has been
        /// disposed.
        /// </summary>
        private VerifyCategoryConfigurationForm _verifyForm = null;
        /// <summary>
        /// Owns the tools context menu created in InitializeComponent and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Tree grid whose rows are TreeGridNode objects; its EditMode is EditProgrammatically, so
        /// cell values change only through the handlers and lookups in this class.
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
        private ContextMenuStrip contextMenuTools;
        private ToolStripMenuItem menuSelectAll;
        private ToolStripMenuItem menuDeselectAll;
        private ToolStripMenuItem menuSelectAllObjectTypes;
        private ToolStripMenuItem menuSelectAllObjectTypesAndMaterials;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem verifyToolStripMenuItem;
        private ToolStripMenuItem menuCollapseAll;
        private ToolStripMenuItem menuExpandAll;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem objectTypesToolStripMenuItem1;
        private ToolStripMenuItem objectTypesAndMaterialsToolStripMenuItem;
        private ToolStripMenuItem objectTypesToolStripMenuItem;
        private ToolStripMenuItem objectTypesMaterialsToolStripMenuItem;
        private CheckBox cbExportAll;
        private ToolStripMenuItem categoryObjectTypesToolStripMenuItem;
        private ToolStripMenuItem categoryObjectTypesAndMaterialsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem menuItemizeAll;
        private ToolStripMenuItem menuItemizeAllObjectTypes;
        private ToolStripMenuItem menuItemizeNone;
        /// <summary>
        /// Column fields are used for their Index to address cells. Their order in the grid is
        /// fixed by InitializeComponent, with the tree column first.
        /// </summary>
        private TreeGridColumn treeColumn;
        private DataGridViewTextBoxColumn descriptionColumn;
        private DataGridViewTextButtonColumn primaryCodeColumn;
        private DataGridViewTextButtonColumn quantityFieldColumn;
        private DataGridViewTextButtonColumn unitColumn;
        private DataGridViewCheckBoxColumn exportColumn;
        /// <summary>
        /// Declared as a text box column, but category and type rows replace their cell with a
        /// check-box cell while populating; material and adjacent rows keep the text box cell.
        /// </summary>
        private DataGridViewTextBoxColumn groupingActiveColumn;
        private DataGridViewTextBoxColumn groupingBtnColumn;
        private DataGridViewTextBoxColumn groupedByColumn;
        private CheckBox hideGroupingText;

        /// <summary>
        /// InitializeComponent runs first because PopulateFormFromConfig addresses cells through
        /// the column objects it creates.
        /// </summary>
        public CategoryConfigurationForm(ExportConfiguration config, IExportConfigurationData exportConfigurationData) {
            InitializeComponent();

            // Both arguments are checked only after the controls exist, so a null argument throws
            // from a fully built but unpopulated form.
            _config = config ?? throw new System.ArgumentNullException("config");
            _exportConfigurationData = exportConfigurationData ?? throw new System.ArgumentNullException("exportConfigurationData");
            // The argument is passed on rather than the field; both refer to the same object here.
            PopulateFormFromConfig(config);
        }

        /// <summary>
        /// Returns at once on null, which the constructor never passes because it has already
        /// thrown for a null config.
        /// </summary>
        private void PopulateFormFromConfig(ExportConfiguration config) {
            if (config == null) {
                return;
            }
            // This is set before the rows are built. The CheckedChanged handler therefore runs on
            // an empty grid and cannot overwrite the per-row Export values loaded below.
            cbExportAll.Checked = config.ExportAllCategories;
            hideGroupingText.Checked = config.HideGroupingText;

            // Clearing first lets the grid be rebuilt without duplicate rows.
            treeGridView1.Rows.Clear();

            // Categories arrive in descending name order and each is inserted at index 0, so the
            // finished grid lists them ascending: "Walls" then "Doors" ends up as Doors, Walls.
            foreach (ExportCategory category in config.Categories.Values.OrderByDescending((cat) => cat.Name)) {
                int rowIndex = 0;
                TreeGridNode rootNode = new TreeGridNode();
                treeGridView1.Nodes.Insert(rowIndex, rootNode);
                ++rowIndex;

                // Cells[0] is the tree column. The "Category: " prefix, like "Type: ", "Material:
                // " and "Adjacent: " below, is part of the text that the filter matches and that
                // the quantity-field warning shows.
                rootNode.Cells[0].Value = string.Format("Category: {0}", category.Name);

                // Category, type, material and adjacent Export values are stored as bools, which
                // the (bool) casts in UpdateConfigurationFromForm rely on.
                rootNode.Cells[exportColumn.Index].Value = category.Export;
                // The Group column is a text box column. Category and type rows get their own
                // check-box cell here, and every handler that casts this cell to
                // DataGridViewCheckBoxCell relies on that. All() over a category with no types is
                // true, so such a category shows as grouped.
                rootNode.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell { ValueType = typeof(bool), Value = category.ObjectTypes.All(t => t.Value.Grouping) };

                // The Tag is how handlers recognise a category row; ToggleNodesExportSelection and
                // ToggleNodesGroupSelection treat any row that is not a type or material, or not a
                // type, as a category.
                rootNode.Tag = category;

                // The grey row background marks categories apart from their types and materials.
                rootNode.DefaultCellStyle.BackColor = Color.LightGray;
                // Types are appended in ascending name order. Materials, then adjacent elements,
                // are appended below each type in descending name order.
                foreach (ExportObjectType objectType in category.ObjectTypes.Values.OrderBy((o) => o.Name)) {
                    // This is computed before the cells so the "Grouped by" text can choose
                    // between the bracketed list and an empty string.
                    bool anyGroupingParameter = objectType.ParameterGroupings.Any();

                    TreeGridNode node = new TreeGridNode();
                    // The type node is attached to its category before its cells are filled, and
                    // before any materials or adjacent elements are hung below it.
                    rootNode.Nodes.Add(node);

                    node.Cells[0].Value = string.Format("Type: {0}", objectType.Name);

                    node.Cells[descriptionColumn.Index].Value = objectType.Description;
                    node.Cells[primaryCodeColumn.Index].Value = objectType.Code;
                    node.Cells[exportColumn.Index].Value = objectType.Export;
                    // A type's quantity field is stored as text; materials and adjacent elements
                    // store an enum, converted with ToString below.
                    node.Cells[quantityFieldColumn.Index].Value = objectType.ExportQuantityField;
                    node.Cells[unitColumn.Index].Value = objectType.ExportUnit;
                    // Unlike the category cell, a type's Group box shows the type's own Grouping
                    // flag directly.
                    node.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell { ValueType = typeof(bool), Value = objectType.Grouping };

                    // The grouping button and "Grouped by" text appear only for types that have
                    // grouping parameters available.
                    if (objectType.AvailableGroupingParameters.Any()) {
                        node.Cells[groupingBtnColumn.Index].ValueType = typeof(DataGridViewButtonCell);
                        // Only these rows get a real button cell; CellContentClick opens the
                        // grouping dialog only when the cell is a DataGridViewButtonCell, so a
                        // click on a plain text cell in this column does nothing.
                        node.Cells[groupingBtnColumn.Index] = new DataGridViewButtonCell { Value = "..." };

                        // Parameter names are joined by ";" in brackets, for example "[Type
                        // Name;Mark]", and the cell is empty when there is no grouping.
                        node.Cells[groupedByColumn.Index].Value = anyGroupingParameter ? "[" + string.Join(";", objectType.ParameterGroupings.Select((pair) => pair.Parameter.Definition.Name)) + "]" : "";
                        if (!objectType.Grouping) {
                            // A type with grouping off gets the same grey cell that
                            // ToggleNodesGroupSelection uses when grouping is switched off.
                            node.Cells[groupedByColumn.Index].Style.BackColor = System.Drawing.SystemColors.Control;
                        }
                    }

                    // Set after the cells, and read by every handler that needs the type behind
                    // the row.
                    node.Tag = objectType;
                    if (objectType.Export) {
                        // Expansion happens only once the node is attached to a grid. A category
                        // opens when any of its types is exported, and a type opens when any of
                        // its materials or adjacent elements is.
                        if (rootNode.DataGridView != null) {
                            rootNode.Expand();
                        }
                    }
                    foreach (ExportMaterial material in objectType.Materials.Values.OrderByDescending((o) => o.Name)) {
                        TreeGridNode subnode = new TreeGridNode();
                        node.Nodes.Add(subnode);

                        subnode.Cells[0].Value = string.Format("Material: {0}", material.Name);
                        subnode.Cells[descriptionColumn.Index].Value = material.Description;
                        subnode.Cells[primaryCodeColumn.Index].Value = material.Code;
                        subnode.Cells[exportColumn.Index].Value = material.Export;
                        // The enum's name becomes the cell text and is parsed back by name in
                        // UpdateConfigurationFromForm. For example Area gives "Area", which
                        // lower-cases to "area" and maps back to Area; Undefined gives "Undefined"
                        // and falls to the default branch, so it also maps back to Undefined.
                        subnode.Cells[quantityFieldColumn.Index].Value = material.ExportQuantityField.ToString();
                        subnode.Cells[unitColumn.Index].Value = material.ExportUnit;
                        // Material rows have no check-box cell in the Group column, so grouping
                        // clicks on them are ignored.
                        subnode.Tag = material;

                        if (material.Export) {
                            if (node.DataGridView != null) {
                                node.Expand();
                            }
                        }
                    }
                    foreach (ExportAdjacentElement adjacentElement in objectType.AdjacentElements.Values.OrderByDescending((ae) => ae.Name)) {
                        TreeGridNode subnode = new TreeGridNode();
                        node.Nodes.Add(subnode);
                        subnode.Cells[0].Value = string.Format("Adjacent: {0}", adjacentElement.Name);
                        subnode.Cells[descriptionColumn.Index].Value = adjacentElement.Description;
                        subnode.Cells[primaryCodeColumn.Index].Value = adjacentElement.Code;
                        subnode.Cells[exportColumn.Index].Value = adjacentElement.Export;
                        // Adjacent values round-trip the same way: Length becomes "Length", then
                        // "length", and maps back to Length.
                        subnode.Cells[quantityFieldColumn.Index].Value = adjacentElement.ExportQuantityField.ToString();
                        subnode.Cells[unitColumn.Index].Value = adjacentElement.ExportUnit;
                        subnode.Tag = adjacentElement;

                        if (adjacentElement.Export) {
                            if (node.DataGridView != null) {
                                node.Expand();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Space on the tree column toggles the current row's node, using the same search as the
        /// other expand calls with expandOnly false.
        /// </summary>
        private void TreeGridView1_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Space && treeGridView1.CurrentCell.ColumnIndex == 0) {
                ExpandCollapseGridNode(treeGridView1.CurrentRow.RowIndex, false);
            }
        }

        /// <summary>
        /// Because the grid's EditMode is EditProgrammatically, a click does not toggle a box by
        /// itself; this handler works out and writes the new value for the Export and Group
        /// columns, and opens the grouping dialog for the button column.
        /// </summary>
        private void TreeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e) {
            TreeGridNode node = treeGridView1.Rows[e.RowIndex] as TreeGridNode;
            if (node == null) {
                return;
            }

            if (e.ColumnIndex == exportColumn.Index && node != null) {
                // Cells in the Export column are check-box cells on every row, since the column is
                // a DataGridViewCheckBoxColumn.
                DataGridViewCheckBoxCell chkCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (chkCell != null) {
                    // The new value is the inverse of the stored one, with null counted as
                    // unchecked.
                    bool value = chkCell.Value == null || !(bool)chkCell.Value;

                    if (node.Tag is ExportCategory) {
                        // Only a category click cascades to the rows below it; any other row
                        // changes only its own box.
                        ToggleNodesExportSelection(node, value, true);
                    } else {
                        ToggleNodesExportSelection(node, value, false);
                    }
                }
            } else if (e.ColumnIndex == groupingActiveColumn.Index) {
                // Material and adjacent rows keep a text box cell in this column, so the cast
                // gives null and the click is ignored.
                DataGridViewCheckBoxCell chkCell = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                if (chkCell == null) {
                    return;
                }
                // Inverted the same way as the Export box, with null counted as unchecked.
                bool value = chkCell.Value == null || !(bool)chkCell.Value;

                // Passing recurse true means a category click reaches its types, and a type turned
                // off also unchecks its category.
                ToggleNodesGroupSelection(node, value, true);
            } else if (e.ColumnIndex == groupingBtnColumn.Index && node.Cells[groupingBtnColumn.Index] is DataGridViewButtonCell) {
                if (node.Tag is ExportObjectType objectType) {
                    // The grouping dialog is handed the type itself, and the row is refreshed from
                    // that type afterwards; the using block disposes the dialog whatever the
                    // result.
                    using (GroupingConfiguration groupingConfigurationForm = new GroupingConfiguration(objectType)) {
                        // ShowDialog gives a nullable bool here, and null counts as cancelled. On
                        // OK, the Group box and "Grouped by" text are refreshed from the edited
                        // type.
                        if (groupingConfigurationForm.ShowDialog().GetValueOrDefault()) {
                            (node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell).Value = objectType.Grouping;
                            DataGridViewTextBoxCell cell = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;

                            // Unlike PopulateFormFromConfig, this always writes brackets, so a
                            // type left with no grouping parameters shows "[]" rather than an
                            // empty cell.
                            cell.Value = "[" + string.Join(";", objectType.ParameterGroupings.Select((pair) => pair.Parameter.Definition.Name)) + "]";

                            // White marks grouping as active, matching what
                            // ToggleNodesGroupSelection sets when grouping is switched on.
                            cell.Style.BackColor = System.Drawing.Color.White;
                        }
                        groupingConfigurationForm.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Only type and material rows open a lookup; other rows fall through both branches. The
        /// result is written only into the row's cells, and the model takes it later in
        /// UpdateConfigurationFromForm.
        /// </summary>
        private void ShowElementPropertiesLookupForm(int columnIndex, int rowIndex) {
            object tag = treeGridView1.Rows[rowIndex].Tag;
            if (tag is ExportObjectType objectType) {
                DataGridViewRow row = treeGridView1.Rows[rowIndex];

                // A null code cell is passed to the data source as "" so it always receives a
                // string.
                string currentValue = row.Cells[primaryCodeColumn.Index].Value == null ? "" : row.Cells[primaryCodeColumn.Index].Value.ToString();
                // For types the lookup is driven by the configuration's cost reference parameter;
                // materials use the overload without it, and their window title names Keynote
                // instead.
                using (LookupFileForm lookupForm = _exportConfigurationData.DisplayElementPropertyLookupForm(objectType, _config.ObjectTypeCostReferenceParameter, currentValue)) {
                    // The data source may return no form, in which case nothing is shown.
                    if (lookupForm != null) {
                        lookupForm.Text = string.Format("{0}: {1}", objectType.Name, _config.ObjectTypeCostReferenceParameter.ToString());
                        if (lookupForm.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                            // The code cell takes the primary value even when the secondary name
                            // does not qualify for the description.
                            row.Cells[primaryCodeColumn.Index].Value = lookupForm.FormResult.PrimaryParameterValue;
                            // The description cell is filled only when the secondary parameter's
                            // name ends in "Description", ignoring case; otherwise only the code
                            // changes.
                            if (lookupForm.FormResult.SecondaryParameterName.EndsWith("Description", StringComparison.InvariantCultureIgnoreCase)) {
                                row.Cells[descriptionColumn.Index].Value = lookupForm.FormResult.SecondaryParameterValue;
                            }
                        }
                    }
                }
            } else if (tag is ExportMaterial material) {
                DataGridViewRow row = treeGridView1.Rows[rowIndex];

                string currentValue = row.Cells[primaryCodeColumn.Index].Value == null ? "" : row.Cells[primaryCodeColumn.Index].Value.ToString();
                using (LookupFileForm lookupForm = _exportConfigurationData.DisplayElementPropertyLookupForm(material, currentValue)) {
                    if (lookupForm != null) {
                        lookupForm.Text = string.Format("{0}: Keynote", material.Name);
                        if (lookupForm.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                            row.Cells[primaryCodeColumn.Index].Value = lookupForm.FormResult.PrimaryParameterValue;
                            if (lookupForm.FormResult.SecondaryParameterName.EndsWith("Description", StringComparison.InvariantCultureIgnoreCase)) {
                                row.Cells[descriptionColumn.Index].Value = lookupForm.FormResult.SecondaryParameterValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the search from the top-level category nodes.
        /// </summary>
        private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly) {
            return ExpandCollapseGridNode(treeGridView1.Nodes, rowIndex, expandOnly);
        }

        /// <summary>
        /// Depth-first search for the node at rowIndex. expandOnly always expands; otherwise the
        /// node toggles. Returns whether a node was found.
        /// </summary>
        private bool ExpandCollapseGridNode(TreeGridNodeCollection nodes, int rowIndex, bool expandOnly) {
            for (var index = 0; index < nodes.Count; index++) {
                TreeGridNode node = nodes[index];
                if (node.RowIndex == rowIndex) {
                    if (expandOnly || !node.IsExpanded) {
                        node.Expand();
                    } else {
                        node.Collapse();
                    }
                    return true;
                }

                // The search also descends into collapsed nodes, so rows under a collapsed parent
                // can still be matched.
                if (ExpandCollapseGridNode(node.Nodes, rowIndex, expandOnly)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The parameter hides the field of the same name, so all writes go to the configuration
        /// passed in. With "Export All" checked, every category, type, material and adjacent
        /// element is exported whatever its box says.
        /// </summary>
        internal void UpdateConfigurationFromForm(ExportConfiguration _config) {
            // Stored on the configuration so the next PopulateFormFromConfig restores the check
            // box.
            _config.ExportAllCategories = cbExportAll.Checked;
            // Hidden and collapsed rows are included, so rows filtered out of view are still
            // written back.
            List<TreeGridNode> rows = GetAllGridRows();
            foreach (DataGridViewRow row in rows) {
                object tag = row.Tag;
                if (tag is ExportCategory category) {
                    category.Export = cbExportAll.Checked || (bool)row.Cells[exportColumn.Index].Value;
                }
                if (tag is ExportObjectType objectType) {
                    objectType.Description = row.Cells[descriptionColumn.Index].Value.ToString();
                    // A null code cell becomes "", so Code is never set to null from a type row.
                    objectType.Code = row.Cells[primaryCodeColumn.Index].Value == null ? "" : row.Cells[primaryCodeColumn.Index].Value.ToString();
                    objectType.Export = cbExportAll.Checked || (bool)row.Cells[exportColumn.Index].Value;
                    objectType.ExportQuantityField = row.Cells[quantityFieldColumn.Index].Value.ToString();
                    // An empty unit cell passes null to StringToExportUnit.
                    objectType.ExportUnit = ExportConfiguration.StringToExportUnit(row.Cells[unitColumn.Index].Value?.ToString());
                    // Types without available grouping parameters never read their Group cell here
                    // and keep the Grouping value the model already holds.
                    if (objectType.AvailableGroupingParameters.Any()) {
                        // The cell holds a bool, because category and type rows get a check-box
                        // cell with ValueType bool while populating.
                        bool grouping = (bool)row.Cells[groupingActiveColumn.Index].Value;

                        // Only a real change of a type's grouping flag counts. When it changes, a
                        // pending Sigma file update is dropped along with its file name.
                        if (objectType.Grouping != grouping) {
                            objectType.Grouping = grouping;
                            if (_config.UpdateSigmaFile) {
                                _config.SigmaFileName = string.Empty;
                                _config.UpdateSigmaFile = false;
                            }
                        }
                    }
                }
                if (tag is ExportMaterial material) {
                    material.Description = row.Cells[descriptionColumn.Index].Value.ToString();
                    material.Code = row.Cells[primaryCodeColumn.Index].Value.ToString();
                    material.Export = cbExportAll.Checked || (bool)row.Cells[exportColumn.Index].Value;
                    // Matching ignores case: "Area" or "VOLUME" map to their field, and any other
                    // text maps to Undefined.
                    switch (row.Cells[quantityFieldColumn.Index].Value.ToString().ToLower()) {
                        case "area":
                            material.ExportQuantityField = ExportMaterialQuantityFields.Area;
                            break;
                        case "volume":
                            material.ExportQuantityField = ExportMaterialQuantityFields.Volume;
                            break;
                        default:
                            material.ExportQuantityField = ExportMaterialQuantityFields.Undefined;
                            break;
                    }
                    material.ExportUnit = ExportConfiguration.StringToExportUnit(row.Cells[unitColumn.Index].Value?.ToString());
                }
                if (tag is ExportAdjacentElement adjacentElement) {
                    adjacentElement.Description = row.Cells[descriptionColumn.Index].Value.ToString();
                    adjacentElement.Code = row.Cells[primaryCodeColumn.Index].Value.ToString();
                    adjacentElement.Export = cbExportAll.Checked || (bool)row.Cells[exportColumn.Index].Value;
                    // Adjacent elements accept only length and area, so "Volume" becomes Undefined
                    // here.
                    switch (row.Cells[quantityFieldColumn.Index].Value.ToString().ToLower()) {
                        case "length":
                            adjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Length;
                            break;
                        case "area":
                            adjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Area;
                            break;
                        default:
                            adjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Undefined;
                            break;
                    }
                    adjacentElement.ExportUnit = ExportConfiguration.StringToExportUnit(row.Cells[unitColumn.Index].Value?.ToString());
                }
            }
        }

        /// <summary>
        /// Raised by the text-button columns: the code column opens the code/keynote lookup, the
        /// quantity column the quantity lookup and the unit column the unit lookup.
        /// </summary>
        private void TreeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e) {
            if (e.ColumnIndex == primaryCodeColumn.Index) {
                ShowElementPropertiesLookupForm(e.ColumnIndex, e.RowIndex);
            } else if (e.ColumnIndex == quantityFieldColumn.Index) {
                ShowQuantityFieldLookup(e.ColumnIndex, e.RowIndex);
            } else if (e.ColumnIndex == unitColumn.Index) {
                ShowUnitFieldLookup(e.ColumnIndex, e.RowIndex);
            }
        }

        /// <summary>
        /// Type and material rows are handled the same way apart from where the parameters come
        /// from; other rows get no dialog.
        /// </summary>
        private void ShowUnitFieldLookup(int columnIndex, int rowIndex) {
            DataGridViewRow row = treeGridView1.Rows[rowIndex];
            var tag = row.Tag;
            if (tag is ExportObjectType objectType) {
                using (LookupForm form = new LookupForm()) {
                    var unitEditCell = row.Cells[unitColumn.Index] as DataGridViewTextBoxCell;
                    // The wait cursor covers building the list only; the finally restores it
                    // before the dialog is shown.
                    Cursor = Cursors.WaitCursor;
                    try {
                        // cutOverflow false returns the cell's full rectangle even when it is
                        // partly scrolled out of view, so the position uses the true bottom edge.
                        Rectangle rectangle = treeGridView1.GetCellDisplayRectangle(unitColumn.Index, rowIndex, false);

                        // The lookup opens just below the cell, at its bottom-left corner
                        // converted from grid to screen coordinates.
                        Point upperLeft = new Point(rectangle.Left, rectangle.Bottom);
                        Point lowerLeft = treeGridView1.PointToScreen(upperLeft);

                        form.Left = lowerLeft.X;
                        form.Top = lowerLeft.Y;

                        // Units are those of the first available parameter whose name equals the
                        // quantity field, ignoring case; with no such parameter the list is empty.
                        // Adjacent elements have no unit lookup.
                        string currentFieldName = row.Cells[quantityFieldColumn.Index].Value.ToString();
                        foreach(ExportParameter param in objectType.AvailableParameters.Values) {
                            if(String.Compare(param.Name, currentFieldName, StringComparison.InvariantCultureIgnoreCase) == 0) {
                                foreach (ExportUnits unit in param.AvailableUnits) {
                                    form.AddText(unit.ToString());
                                }
                                break;
                            }
                        }

                        // The current unit text is preselected in the list when present.
                        if (unitEditCell.Value != null) {
                            form.SelectedText = unitEditCell.Value.ToString();
                        }
                    } finally {
                        Cursor = Cursors.Default;
                    }
                    // Only OK writes back; the text goes into the cell and is converted with
                    // StringToExportUnit on the way to the model.
                    if (form.ShowDialog() == DialogResult.OK) {
                        unitEditCell.Value = form.SelectedText;
                    }
                }
            } else if (tag is ExportMaterial material) {
                using (LookupForm form = new LookupForm()) {
                    var unitEditCell = row.Cells[unitColumn.Index] as DataGridViewTextBoxCell;
                    Cursor = Cursors.WaitCursor;
                    try {
                        Rectangle rectangle = treeGridView1.GetCellDisplayRectangle(unitColumn.Index, rowIndex, false);

                        Point upperLeft = new Point(rectangle.Left, rectangle.Bottom);
                        Point lowerLeft = treeGridView1.PointToScreen(upperLeft);

                        form.Left = lowerLeft.X;
                        form.Top = lowerLeft.Y;

                        string currentFieldName = row.Cells[quantityFieldColumn.Index].Value.ToString();
                        foreach (ExportParameter param in material.AvailableParameters.Values) {
                            if (String.Compare(param.Name, currentFieldName, StringComparison.InvariantCultureIgnoreCase) == 0) {
                                foreach (ExportUnits unit in param.AvailableUnits) {
                                    form.AddText(unit.ToString());
                                }
                                break;
                            }
                        }

                        if (unitEditCell.Value != null) {
                            form.SelectedText = unitEditCell.Value.ToString();
                        }
                    } finally {
                        Cursor = Cursors.Default;
                    }
                    if (form.ShowDialog() == DialogResult.OK) {
                        unitEditCell.Value = form.SelectedText;
                    }
                }
            }
        }

        /// <summary>
        /// Each row kind fills the list differently: types offer only valid quantity-field names,
        /// materials all their parameter names, and adjacent elements a fixed choice by Id.
        /// </summary>
        private void ShowQuantityFieldLookup(int columnIndex, int rowIndex) {
            DataGridViewRow row = treeGridView1.Rows[rowIndex];
            object tag = row.Tag;
            if (tag is ExportObjectType objectType) {
                using (LookupForm form = new LookupForm()) {
                    var quantityEditCell = row.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;
                    var unitEditCell = row.Cells[unitColumn.Index] as DataGridViewTextBoxCell;
                    QuantityFieldAndUnitCollection unitCollection = null;
                    Cursor = Cursors.WaitCursor;
                    try {
                        Rectangle rectangle = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);

                        Point upperLeft = new Point(rectangle.Left, rectangle.Bottom);
                        Point lowerLeft = treeGridView1.PointToScreen(upperLeft);

                        form.Left = lowerLeft.X;
                        form.Top = lowerLeft.Y;

                        // Parameters are added in the dictionary's value order; nothing here sorts
                        // them.
                        foreach (ExportParameter param in objectType.AvailableParameters.Values) {
                            // For object types, only parameters the configuration accepts as
                            // quantity fields are offered; materials list all their parameters.
                            if (_config.QuantityFields.IsValid(param.Name)) {
                                form.AddText(param.Name);
                            }
                        }
                        if (quantityEditCell.Value != null) {
                            form.SelectedText = quantityEditCell.Value.ToString();
                        }
                    } finally {
                        Cursor = Cursors.Default;
                    }
                    if (form.ShowDialog() == DialogResult.OK) {
                        // The unit list comes from the parameter named by the quantity field.
                        // Picking a different field, ignoring case, therefore resets the unit to
                        // "Default".
                        if (String.Compare(quantityEditCell.Value.ToString(), form.SelectedText, StringComparison.InvariantCultureIgnoreCase) != 0) {
                            // For example, a cell holding "Area" with "Volume" picked gets unit
                            // "Default", while picking "area" leaves the unit as it was.
                            unitEditCell.Value = "Default";
                        }
                        // The quantity cell is written after the comparison above, which needs the
                        // old value.
                        quantityEditCell.Value = form.SelectedText;

                        if (string.IsNullOrEmpty(unitEditCell.Value as string) && unitCollection != null) {
                            QuantityFieldAndUnit item = unitCollection[form.SelectedText];
                            if (item != null) {
                                unitEditCell.Value = item.DefaultUnit;
                            }
                        }
                    }
                }
            } else if (tag is ExportMaterial material) {
                using (LookupForm form = new LookupForm()) {
                    var quantityEditCell = row.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;
                    Cursor = Cursors.WaitCursor;
                    try {
                        Rectangle rectangle = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);

                        Point upperLeft = new Point(rectangle.Left, rectangle.Bottom);
                        Point lowerLeft = treeGridView1.PointToScreen(upperLeft);

                        form.Left = lowerLeft.X;
                        form.Top = lowerLeft.Y;

                        foreach (ExportParameter param in material.AvailableParameters.Values) {
                            form.AddText(param.Name);
                        }
                        if (quantityEditCell.Value != null) {
                            form.SelectedText = quantityEditCell.Value.ToString();
                        }
                    } finally {
                        Cursor = Cursors.Default;
                    }
                    if (form.ShowDialog() == DialogResult.OK) {
                        // Material rows have no unit reset here, so changing a material's quantity
                        // field keeps its unit.
                        quantityEditCell.Value = form.SelectedText;
                    }
                }
            } else if (tag is ExportAdjacentElement adjacentElement) {
                using (LookupForm form = new LookupForm()) {
                    var qTakeoffPropertiesEditCell = row.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;
                    Cursor = Cursors.WaitCursor;
                    try {
                        Rectangle rectangle = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);

                        Point upperLeft = new Point(rectangle.Left, rectangle.Bottom);
                        Point lowerLeft = treeGridView1.PointToScreen(upperLeft);

                        form.Left = lowerLeft.X;
                        form.Top = lowerLeft.Y;

                        // Only Id 1 and Id 2 get a choice; any other adjacent element opens an
                        // empty list.
                        if (adjacentElement.Id == 1) {
                            form.AddText("Length");
                        }
                        if (adjacentElement.Id == 2) {
                            form.AddText("Area");
                        }

                        if (qTakeoffPropertiesEditCell.Value != null) {
                            form.SelectedText = qTakeoffPropertiesEditCell.Value.ToString();
                        }
                    } finally {
                        Cursor = Cursors.Default;
                    }
                    if (form.ShowDialog() == DialogResult.OK) {
                        // The chosen text is later turned into Length, Area or Undefined by the
                        // switch in UpdateConfigurationFromForm.
                        qTakeoffPropertiesEditCell.Value = form.SelectedText;
                    }
                }
            }
        }

        /// <summary>
        /// Runs each time a cell is entered, so ShowButton is set afresh for whichever text-button
        /// cell gets focus.
        /// </summary>
        private void TreeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e) {
            DataGridViewRow row = treeGridView1.Rows[e.RowIndex];

            // Only the code, quantity field and unit columns hold text-button cells.
            if (row.Cells[e.ColumnIndex] is DataGridViewTextButtonCell codeCell) {
                // Lookup buttons show only on object type and material rows; category and adjacent
                // rows get none.
                codeCell.ShowButton = row.Tag is ExportObjectType || row.Tag is ExportMaterial;
            }
        }

        /// <summary>
        /// btnOK has no DialogResult of its own, so without this assignment a click leaves the
        /// dialog open.
        /// </summary>
        private void BtnOK_Click(object sender, EventArgs e) {
            // The form closes with OK only after verification passes; Cancel closes through the
            // button's own DialogResult.
            if (VerifyFormData()) {
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        /// <summary>
        /// Only exported object types and materials are checked. The first one without a quantity
        /// field prompts the user: Yes accepts the form without checking further rows, and No moves
        /// to that quantity cell and keeps the dialog open.
        /// </summary>
        private bool VerifyFormData() {
            List<TreeGridNode> rows = GetAllGridRows();
            foreach (DataGridViewRow row in rows) {
                // A null Export cell counts as not exported, so such rows never trigger the
                // warning.
                bool export = row.Cells[exportColumn.Index].Value != null && (bool)row.Cells[exportColumn.Index].Value;
                // Material quantity cells hold enum names as text, so a material with Undefined
                // reads "Undefined" and is not empty; only a null or empty cell triggers the
                // warning.
                string quantityField = row.Cells[quantityFieldColumn.Index].Value == null ? "" : (string)row.Cells[quantityFieldColumn.Index].Value;
                if (export && string.IsNullOrEmpty(quantityField) && IsObjectTypeOrElementAtRow(row)) {
                    // The tree text carries its prefix, so the message names, for example, "Type:
                    // Basic Wall".
                    string treeColumnValue = (string)row.Cells[treeColumn.Index].Value;
                    if (MessageBox.Show(string.Format("'{0}' is exported, but there is no quantity field specified. Elements of this type will therefore not be exported to Sigma.\n\nContinue anyway?", treeColumnValue), "Sigma Revit Integration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                        return true;
                    }
                    // Moving the current cell to the quantity field of that row points the user at
                    // the value to fill in before pressing OK again.
                    treeGridView1.CurrentCell = row.Cells[quantityFieldColumn.Index];
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adjacent elements do not count here, so OK never requires a quantity field for them.
        /// </summary>
        private bool IsObjectTypeOrElementAtRow(DataGridViewRow row) {
            object tag = row.Tag;
            return ((tag is ExportObjectType) || (tag is ExportMaterial));
        }

        /// <summary>
        /// The filter button and Enter in the filter box run the same search with the box's current
        /// text.
        /// </summary>
        private void BtnFilter_Click(object sender, EventArgs e) {
            Search(txtFilter.Text);
        }

        /// <summary>
        /// A null node ends the recursion, so the walk stops above the top-level category.
        /// </summary>
        private void ExpandNodeRecursivelyFromTop(TreeGridNode node) {
            if (node == null) {
                return;
            }
            // This recurses upward first, so expansion runs from the top-level row down to this
            // node.
            ExpandNodeRecursivelyFromTop(node.Parent);
            node.Expand();
        }

        private void Search(string searchFor) {
            // The filter text is used as a case-insensitive regular expression. Characters such as
            // '.' or '(' keep their regex meaning, and a pattern Regex cannot parse filters
            // nothing.
            Regex regEx;
            try {
                // A new compiled regex is built on every search; for example "wall" matches
                // "Category: Walls" and "Type: Basic Wall" alike.
                regEx = new Regex(searchFor, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            } catch (ArgumentException) {
                return;
            }

            List<TreeGridNode> rows = GetAllGridRows();
            // Rows come parent first. A category hidden for not matching is shown again when a
            // later type or material under it matches: filter "Concrete" hides "Category: Walls",
            // then "Material: Concrete" shows it again.
            foreach (TreeGridNode row in rows) {
                // A null tree cell is matched as "", so an empty pattern still matches it.
                string text = row.Cells[treeColumn.Index].Value == null ? "" : (string)row.Cells[treeColumn.Index].Value;
                if (!regEx.IsMatch(text)) {
                    row.Visible = false;
                } else {
                    TreeGridNode rowToShow = row;
                    // The walk goes up through every ancestor, so a matching material makes its
                    // type and category visible and expanded too.
                    while (rowToShow != null) {
                        rowToShow.Visible = true;
                        // An empty filter matches every row and makes all of them visible, but
                        // expands nothing.
                        if (!string.IsNullOrEmpty(searchFor)) {
                            ExpandNodeRecursivelyFromTop(rowToShow);
                        }
                        rowToShow = rowToShow.Parent;
                    }
                }
            }
        }

        /// <summary>
        /// Rows are returned in pre-order, each parent before its children, including collapsed and
        /// hidden rows. Search, VerifyFormData and GetCategoryConfigLines depend on this order.
        /// </summary>
        private List<TreeGridNode> GetAllGridRows() {
            // The list is rebuilt from the tree on every call, so it always reflects the current
            // nodes.
            List<TreeGridNode> rows = new List<TreeGridNode>();
            GetAllGridRowsRecursively(rows, treeGridView1.Nodes);
            return rows;
        }

        private void GetAllGridRowsRecursively(List<TreeGridNode> rows, TreeGridNodeCollection nodes) {
            foreach (TreeGridNode node in nodes) {
                // The parent is added before recursing, which gives the pre-order that the callers
                // rely on.
                rows.Add(node);
                GetAllGridRowsRecursively(rows, node.Nodes);
            }
        }

        private void TreeGridView1_NodeExpanding(object sender, ExpandingEventArgs e) {
            // Expanding a node makes all its direct children visible, including children that an
            // earlier filter had hidden.
            foreach (TreeGridNode node in e.Node.Nodes) {
                node.Visible = true;
            }
        }

        /// <summary>
        /// Enter runs the search, and marking it handled keeps the key from reaching the form.
        /// </summary>
        private void TxtFilter_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Enter) {
                Search(txtFilter.Text);
                e.Handled = true;
            }
        }

        private void BtnTools_Click(object sender, EventArgs e) {
            // The menu opens just under the Tools button, at its bottom-left corner.
            contextMenuTools.Show(btnTools, 0, btnTools.Height);
        }

        /// <summary>
        /// Checks the Export box of each type row, opening its collapsed category so the change is
        /// visible. Category and material boxes are left as they are.
        /// </summary>
        private void MenuSelectAllObjectTypes_Click(object sender, EventArgs e) {
            List<TreeGridNode> rows = GetAllGridRows();
            foreach (TreeGridNode node in rows) {
                if (node.Tag is ExportObjectType) {
                    DataGridViewCheckBoxCell chkCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (chkCell != null) {
                        // The DataGridView check keeps Expand from running on a node not attached
                        // to a grid, as PopulateFormFromConfig also does.
                        if (node.Parent != null && node.Parent.DataGridView != null && !node.Parent.IsExpanded) {
                            node.Parent.Expand();
                        }
                        chkCell.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Also run by the Export All check box; it checks categories, types and materials but not
        /// adjacent elements.
        /// </summary>
        private void MenuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e) {
            List<TreeGridNode> rows = GetAllGridRows();
            foreach (TreeGridNode node in rows) {
                object tag = node.Tag;
                if (tag is ExportObjectType ||
                    tag is ExportMaterial ||
                    tag is ExportCategory) {
                    DataGridViewCheckBoxCell chkCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (chkCell != null) {
                        if (node.Parent != null && node.Parent.DataGridView != null && !node.Parent.IsExpanded) {
                            // Categories never expand their parent here, and adjacent elements are
                            // not selected.
                            if (!(tag is ExportCategory)) {
                                node.Parent.Expand();
                            }
                        }
                        chkCell.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Works on the category containing the current row: its own box and every type under it
        /// are checked, without cascading to materials.
        /// </summary>
        private void CategoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e) {
            // Depends on FindCategoryNode's precondition that the current row lies under a
            // category.
            TreeGridNode node = FindCategoryNode(treeGridView1.CurrentRow);

            ToggleNodesExportSelection(node, true, false);
            foreach (TreeGridNode child in node.Nodes) {
                if (child.Tag is ExportObjectType) {
                    ToggleNodesExportSelection(child, true, false);
                }
            }
        }

        /// <summary>
        /// With recurse true, the category cascades to its types, and each checked type also checks
        /// its materials.
        /// </summary>
        private void CategoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e) {
            TreeGridNode node = FindCategoryNode(treeGridView1.CurrentRow);

            ToggleNodesExportSelection(node, true, true);
        }

        /// <summary>
        /// Clears every row's Export box, adjacent elements included.
        /// </summary>
        private void MenuDeselectAll_Click(object sender, EventArgs e) {
            // Every row in the Export column holds a check-box cell, so this reaches all rows.
            List<TreeGridNode> rows = GetAllGridRows();
            foreach (TreeGridNode node in rows) {
                DataGridViewCheckBoxCell chkCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (chkCell != null) {
                    chkCell.Value = false;
                }
            }
        }

        /// <summary>
        /// Also run when Export All is unchecked; adjacent element rows keep their boxes.
        /// </summary>
        private void MenuDeselectAllObjectTypesAndMaterials_Click(object sender, EventArgs e) {
            List<TreeGridNode> rows = GetAllGridRows();
            foreach (TreeGridNode node in rows) {
                object tag = node.Tag;
                if (tag is ExportObjectType || tag is ExportMaterial || tag is ExportCategory) {
                    DataGridViewCheckBoxCell chkCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (chkCell != null) {
                        chkCell.Value = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the Export box of this node. With recurse false nothing else changes. With recurse
        /// on a category, each object type under it gets the same value, and checking also checks
        /// their materials; adjacent elements are never reached.
        /// </summary>
        private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse) {
            object tag = node.Tag;
            DataGridViewCheckBoxCell chkCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
            if (chkCell != null) {

                chkCell.Value = checkValue;
            }
            if (!recurse) {
                return;
            }
            if (tag is ExportObjectType t || tag is ExportMaterial) {
                if (!checkValue) {
                    // Unchecking a type clears its category's box, and unchecking a material
                    // clears its type's box. The parent's other children are left as they are.
                    ToggleNodesExportSelection(node.Parent, checkValue, false);
                }
                if (tag is ExportObjectType && checkValue) {
                    foreach (TreeGridNode child in node.Nodes) {
                        if (child.Tag is ExportMaterial) {
                            ToggleNodesExportSelection(child, checkValue, false);
                        }
                    }
                }
            } else {
                // Reached for category rows, whose children are types. Each type is expanded into
                // view and then recursed into. When unchecking, the recursive call also clears the
                // category again, and the types' materials keep their boxes: unchecking category
                // Walls clears the Walls box and every Walls type but no material under them.
                foreach (TreeGridNode child in node.Nodes) {
                    tag = child.Tag;
                    if (tag is ExportObjectType childObjectType || tag is ExportMaterial) {
                        chkCell = child.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                        if (chkCell != null) {
                            if (child.Parent != null && child.Parent.DataGridView != null && !child.Parent.IsExpanded) {
                                child.Parent.Expand();
                            }

                            // && binds tighter than ||, so this reads (!recurse && object type) ||
                            // !checkValue. Recurse is always true inside this loop, so this write
                            // happens only when unchecking; checking reaches the child through the
                            // recursive call below.
                            if (!recurse && tag is ExportObjectType || !checkValue) {
                                chkCell.Value = checkValue;
                            }
                        }
                        if (recurse) {
                            // When checking, this call sets the type's box and then checks its
                            // materials.
                            ToggleNodesExportSelection(child, checkValue, recurse);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Materials and adjacent elements have no grouping and are skipped. For an object type,
        /// the model's Grouping is written at once rather than on OK, and a change drops the Sigma
        /// file to update, as UpdateConfigurationFromForm does. On a category with recurse,
        /// child types get their cell and "Grouped by" text, but their Grouping flag is left for
        /// UpdateConfigurationFromForm to read from the cell.
        /// </summary>
        private void ToggleNodesGroupSelection(TreeGridNode node, bool checkValue, bool recurse) {
            // Group state lives both in the model and in two cells per type: the Group check box
            // and the "Grouped by" text with its background colour.
            object tag = node.Tag;
            if (tag is ExportMaterial || tag is ExportAdjacentElement) {
                return;
            }

            DataGridViewCheckBoxCell chkCell = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
            if (chkCell != null) {
                chkCell.Value = checkValue;
            }
            if (node.Tag is ExportObjectType objectType) {
                // Only a real change writes the model, so clicking a box to the value it already
                // has leaves the Sigma file setting alone.
                if (objectType.Grouping != (bool)chkCell.Value) {
                    objectType.Grouping = (bool)chkCell.Value;
                    // Force Sigma configuration file to (re)generate.
                    if (_config.UpdateSigmaFile) {
                        _config.SigmaFileName = string.Empty;
                        _config.UpdateSigmaFile = false;
                    }
                }
                DataGridViewTextBoxCell cell = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                if ((bool)chkCell.Value) {
                    if (objectType.ParameterGroupings.Any()) {
                        cell.Value = "[" + string.Join(";", objectType.ParameterGroupings.Select((pair) => pair.Parameter.Definition.Name)) + "]";
                    } else {
                        // set empty grouping parameter
                        Autodesk.Revit.DB.Parameter param = objectType.AvailableGroupingParameters.FirstOrDefault((d) => d.Definition.Name == "Type Name");
                        if (param != null) {
                            objectType.ParameterGroupings.Add( (param, new List<string> { "*" }));
                            cell.Value = "[" + param.Definition.Name + "]";
                        }
                    }

                    // White marks active grouping and the Control colour below marks it off, the
                    // same pair used when populating and in the grouping dialog handler.
                    cell.Style.BackColor = System.Drawing.Color.White;
                } else {
                    // Switching off clears the "Grouped by" text here, unlike MenuGroupNone_Click,
                    // which keeps it.
                    cell.Value = "";
                    cell.Style.BackColor = System.Drawing.SystemColors.Control;
                }
            }

            if (!recurse) {
                return;
            }
            // Checking a type does not check its category, even when every sibling type is now
            // grouped.
            if (tag is ExportObjectType t) {
                if (!checkValue) {
                    // Turning grouping off on a type unchecks only its category's Group box;
                    // sibling types keep theirs.
                    ToggleNodesGroupSelection(node.Parent, checkValue, false);
                }
            } else {
                // Reached for category rows; each child type gets its Group cell and "Grouped by"
                // text set, and its collapsed category is expanded into view.
                foreach (TreeGridNode child in node.Nodes) {
                    tag = child.Tag;
                    if (tag is ExportObjectType childObjectType) {
                        chkCell = child.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                        if (chkCell != null) {
                            if (child.Parent != null && child.Parent.DataGridView != null && !child.Parent.IsExpanded) {
                                child.Parent.Expand();
                            }

                            chkCell.Value = checkValue;

                            DataGridViewTextBoxCell cell = child.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                            if ((bool)chkCell.Value) {
                                if (childObjectType.ParameterGroupings.Any()) {
                                    cell.Value = "[" + string.Join(";", childObjectType.ParameterGroupings.Select((pair) => pair.Parameter.Definition.Name)) + "]";
                                } else {
                                    // set empty grouping parameter
                                    Autodesk.Revit.DB.Parameter param = childObjectType.AvailableGroupingParameters.FirstOrDefault((d) => d.Definition.Name == "Type Name");
                                    if (param != null) {
                                        // The "Type Name" default is added to the child type's
                                        // model straight away, though the child's Grouping flag
                                        // waits for UpdateConfigurationFromForm.
                                        childObjectType.ParameterGroupings.Add((param, new List<string> { "*" }));
                                        cell.Value = "[" + param.Definition.Name + "]";
                                    }
                                }

                                cell.Style.BackColor = System.Drawing.Color.White;
                            } else {
                                cell.Value = "";
                                cell.Style.BackColor = System.Drawing.SystemColors.Control;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Precondition: the row lies inside a category's subtree, as every row built by
        /// PopulateFormFromConfig does. Otherwise the walk runs past the top onto a null node.
        /// </summary>
        private TreeGridNode FindCategoryNode(TreeGridNode node) {
            // Walks up the parents until a row tagged with an ExportCategory is found, returning
            // the row itself when it is already a category.
            object tag = node.Tag;
            while (!(tag is ExportCategory)) {
                node = node.Parent;
                tag = node.Tag;
            }
            return node;
        }

        private void VerifyToolStripMenuItem_Click(object sender, EventArgs e) {
            // One modeless verify window is kept and reused; a new one is created only after the
            // old one has been disposed.
            if (_verifyForm == null || _verifyForm.IsDisposed) {
                // The verify window is given this form and the configuration being edited.
                _verifyForm = new VerifyCategoryConfigurationForm(this, _config);
            }

            // The lookup file name comes from the first object type of the first category in
            // dictionary order, and is set only when both exist; otherwise the window keeps its
            // earlier value.
            if (_config.Categories.Count > 0 && _config.Categories.Values.First().ObjectTypes.Count > 0) {
                // Uses the same cost reference parameter as the type code lookup.
                string sigmaFileName = _exportConfigurationData.GetLookupSigmaFileName(_config.Categories.Values.First().ObjectTypes.Values.First(),
                    _config.ObjectTypeCostReferenceParameter);
                _verifyForm.SigmaLookupFileName = sigmaFileName;
            }

            // A window already on screen is brought to the front instead of being shown again.
            if (_verifyForm.Visible) {
                _verifyForm.Activate();
            } else {
                // Showing it with this form as owner keeps it above the dialog while both are
                // open.
                _verifyForm.Show(this);
            }
        }

        /// <summary>
        /// There is one line per grid row in tree order. Empty cells become "" and an empty Export
        /// cell becomes false. Each line keeps its node so GotoLine can return to it.
        /// </summary>
        internal List<CategoryConfigLine> GetCategoryConfigLines() {
            // Lines are a snapshot of the cells, not of the model, so edits not yet written back
            // by UpdateConfigurationFromForm are included.
            List<CategoryConfigLine> lines = new List<CategoryConfigLine>();
            List<TreeGridNode> rows = GetAllGridRows();
            foreach (TreeGridNode node in rows) {
                CategoryConfigLine line = new CategoryConfigLine {
                    Node = node,
                    Name = node.Cells[treeColumn.Index].Value == null ? "" : node.Cells[treeColumn.Index].Value.ToString(),
                    Description = node.Cells[descriptionColumn.Index].Value == null ? "" : node.Cells[descriptionColumn.Index].Value.ToString(),
                    Code = node.Cells[primaryCodeColumn.Index].Value == null ? "" : node.Cells[primaryCodeColumn.Index].Value.ToString(),
                    Export = node.Cells[exportColumn.Index].Value != null && (bool)node.Cells[exportColumn.Index].Value,
                    QuantityField = node.Cells[quantityFieldColumn.Index].Value == null ? "" : node.Cells[quantityFieldColumn.Index].Value.ToString(),
                    Unit = node.Cells[unitColumn.Index].Value == null ? "" : node.Cells[unitColumn.Index].Value.ToString()
                };
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// Expects a line produced by GetCategoryConfigLines, whose node is still in this grid.
        /// </summary>
        internal void GotoLine(CategoryConfigLine line) {
            TreeGridNode node = line.Node;
            TreeGridNode parentNode = node.Parent;
            // Ancestors are expanded first so the row is shown before the grid scrolls to its
            // RowIndex and selects its code cell.
            while (parentNode != null) {
                parentNode.Expand();
                parentNode = parentNode.Parent;
            }
            // Scrolling makes the row the first one displayed.
            treeGridView1.FirstDisplayedScrollingRowIndex = node.RowIndex;
            // Repainting after the scroll shows the new rows before the current cell moves.
            treeGridView1.Refresh();

            // Focus goes to the code cell, the column a lookup would edit.
            treeGridView1.CurrentCell = node.Cells[primaryCodeColumn.Index];
            node.Selected = true;
        }

        /// <summary>
        /// Only the cell is checked here; objectType.Grouping follows later in
        /// UpdateConfigurationFromForm, and only for types with grouping parameters. The "Type
        /// Name" default, however, is added to the model straight away.
        /// </summary>
        private void MenuGroupAllOnObjectTypeName_Click(object sender, EventArgs e) {
            // Runs over every type row, including ones the filter has hidden.
            foreach (TreeGridNode row in GetAllGridRows()) {
                object tag = row.Tag;
                if (tag is ExportObjectType) {
                    DataGridViewCheckBoxCell chkCell = row.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                    if (chkCell != null) {
                        chkCell.Value = true;
                        DataGridViewTextBoxCell cell = row.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;

                        ExportObjectType objectType = tag as ExportObjectType;
                        if (objectType.ParameterGroupings.Any()) {
                            cell.Value = "[" + string.Join(";", objectType.ParameterGroupings.Select((pair) => pair.Parameter.Definition.Name)) + "]";
                        } else {
                            // set empty grouping parameter
                            Autodesk.Revit.DB.Parameter param = objectType.AvailableGroupingParameters.FirstOrDefault((d) => d.Definition.Name == "Type Name");
                            if (param != null) {
                                objectType.ParameterGroupings.Add((param, new List<string> { "*" }));
                                cell.Value = "[" + param.Definition.Name + "]";
                            }
                        }

                        // Every type row turns white, including one left without any grouping text
                        // because it has no "Type Name" parameter.
                        cell.Style.BackColor = System.Drawing.Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Grouping off is written to the model at once, and a change drops the Sigma file to
        /// update. The "Grouped by" text stays, and only its background turns grey.
        /// </summary>
        private void MenuGroupNone_Click(object sender, EventArgs e) {
            // Runs over every type row, whether or not it is visible.
            foreach (DataGridViewRow row in GetAllGridRows()) {
                object tag = row.Tag;
                if (tag is ExportObjectType) {
                    DataGridViewCheckBoxCell chkCell = row.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                    if (chkCell != null) {
                        chkCell.Value = false;

                        if (tag is ExportObjectType objectType) {
                            if (objectType.Grouping != (bool)chkCell.Value) {
                                objectType.Grouping = (bool)chkCell.Value;
                                // Force Sigma configuration file to (re)generate.
                                if (_config.UpdateSigmaFile) {
                                    _config.SigmaFileName = string.Empty;
                                    _config.UpdateSigmaFile = false;
                                }
                            }
                            DataGridViewTextBoxCell cell = row.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;

                            cell.Style.BackColor = System.Drawing.SystemColors.Control;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expand All &gt; Object Types: expands only the categories, showing their types.
        /// </summary>
        private void ObjectTypesToolStripMenuItem_Click(object sender, EventArgs e) {
            Expand(treeGridView1.Nodes, false);
        }

        /// <summary>
        /// Expand All &gt; Object Types and Materials: expands every level.
        /// </summary>
        private void ObjectTypesMaterialsToolStripMenuItem_Click(object sender, EventArgs e) {
            Expand(treeGridView1.Nodes, true);
        }

        /// <summary>
        /// Collapse All &gt; Object Types: collapses only the categories, leaving the expansion
        /// state of types inside them as it was.
        /// </summary>
        private void ObjectTypesToolStripMenuItem1_Click(object sender, EventArgs e) {
            Collapse(treeGridView1.Nodes, false);
        }

        /// <summary>
        /// Collapse All &gt; Object Types and Materials: collapses every level, children first.
        /// </summary>
        private void ObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e) {
            Collapse(treeGridView1.Nodes, true);
        }

        /// <summary>
        /// Children collapse before their parent, while Expand goes parent first. With recursive
        /// false only categories change.
        /// </summary>
        private void Collapse(TreeGridNodeCollection nodes, bool recursive) {
            // Nodes without children are still collapsed, which has no visible effect.
            foreach (TreeGridNode node in nodes) {
                if (recursive && node.HasChildren) {
                    Collapse(node.Nodes, true);
                }
                node.Collapse();
            }
        }

        private void Expand(TreeGridNodeCollection nodes, bool recursive) {
            foreach (TreeGridNode node in nodes) {
                // With recursive true, each node is expanded before its children are visited.
                node.Expand();
                if (recursive && node.HasChildren) {
                    Expand(node.Nodes, true);
                }
            }
        }

        /// <summary>
        /// Checking selects categories, types and materials and collapses the whole tree;
        /// unchecking clears those same rows. Adjacent elements are left unchanged either way.
        /// </summary>
        private void CbExportAll_CheckedChanged(object sender, EventArgs e) {
            // Also runs when PopulateFormFromConfig sets the check box, while the grid is still
            // empty.
            if (cbExportAll.Checked) {
                MenuSelectAllObjectTypesAndMaterials_Click(sender, e);
                Collapse(treeGridView1.Nodes, true);
            } else {
                MenuDeselectAllObjectTypesAndMaterials_Click(sender, e);
            }
        }

        private void HideGroupingText_CheckedChanged(object sender, EventArgs e) {
            // This is written to the configuration on every change, not on OK.
            _config.HideGroupingText = hideGroupingText.Checked;
        }

        /// <summary>
        /// Disposing the container also disposes the tools context menu that was created with it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order given to Columns.AddRange fixes each column's Index, and
        /// PopulateFormFromConfig's Cells[0] relies on the tree column being first. btnCancel
        /// carries DialogResult Cancel, while btnOK carries none and is handled by BtnOK_Click.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CategoryConfigurationForm));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.lblGroupByHelp = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.treeGridView1 = new ExpandableGridView.TreeGridView();
            this.treeColumn = new ExpandableGridView.TreeGridColumn();
            this.descriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.primaryCodeColumn = new ExpandableGridView.DataGridViewTextButtonColumn();
            this.quantityFieldColumn = new ExpandableGridView.DataGridViewTextButtonColumn();
            this.unitColumn = new ExpandableGridView.DataGridViewTextButtonColumn();
            this.exportColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.groupingActiveColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupingBtnColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupedByColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pnlLine = new System.Windows.Forms.Panel();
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
            this.verifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemizeAll = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemizeAllObjectTypes = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemizeNone = new System.Windows.Forms.ToolStripMenuItem();
            this.cbExportAll = new System.Windows.Forms.CheckBox();
            this.hideGroupingText = new System.Windows.Forms.CheckBox();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeGridView1)).BeginInit();
            this.contextMenuTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(816, 526);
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
            this.btnCancel.Location = new System.Drawing.Point(897, 526);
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
            this.pnlTop.Size = new System.Drawing.Size(984, 50);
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
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.treeGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.treeGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.treeGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.treeColumn,
            this.descriptionColumn,
            this.primaryCodeColumn,
            this.quantityFieldColumn,
            this.unitColumn,
            this.exportColumn,
            this.groupingActiveColumn,
            this.groupingBtnColumn,
            this.groupedByColumn});
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Tahoma", 8.25F);
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.treeGridView1.DefaultCellStyle = dataGridViewCellStyle3;
            this.treeGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.treeGridView1.ImageList = null;
            this.treeGridView1.Location = new System.Drawing.Point(12, 90);
            this.treeGridView1.MultiSelect = false;
            this.treeGridView1.Name = "treeGridView1";
            this.treeGridView1.RowHeadersVisible = false;
            this.treeGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.treeGridView1.ShowCellErrors = false;
            this.treeGridView1.ShowCellToolTips = false;
            this.treeGridView1.ShowEditingIcon = false;
            this.treeGridView1.ShowRowErrors = false;
            this.treeGridView1.Size = new System.Drawing.Size(960, 423);
            this.treeGridView1.TabIndex = 0;
            this.treeGridView1.NodeExpanding += new ExpandableGridView.ExpandingEventHandler(this.TreeGridView1_NodeExpanding);
            this.treeGridView1.TextButtonClicked += new ExpandableGridView.TextButtonClickedEventHandler(this.TreeGridView1_TextButtonClicked);
            this.treeGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.TreeGridView1_CellContentClick);
            this.treeGridView1.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.TreeGridView1_CellEnter);
            this.treeGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TreeGridView1_KeyDown);
            // 
            // treeColumn
            // 
            this.treeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.treeColumn.DefaultCellStyle = dataGridViewCellStyle4;
            this.treeColumn.DefaultNodeImage = null;
            this.treeColumn.FillWeight = 35F;
            this.treeColumn.HeaderText = "Objects";
            this.treeColumn.Name = "treeColumn";
            this.treeColumn.ReadOnly = true;
            this.treeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // descriptionColumn
            // 
            this.descriptionColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.descriptionColumn.FillWeight = 15F;
            this.descriptionColumn.HeaderText = "Description";
            this.descriptionColumn.Name = "descriptionColumn";
            this.descriptionColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // primaryCodeColumn
            // 
            this.primaryCodeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.primaryCodeColumn.FillWeight = 15F;
            this.primaryCodeColumn.HeaderText = "Code/Keynote";
            this.primaryCodeColumn.Name = "primaryCodeColumn";
            this.primaryCodeColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.primaryCodeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // quantityFieldColumn
            // 
            this.quantityFieldColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.quantityFieldColumn.FillWeight = 15F;
            this.quantityFieldColumn.HeaderText = "QuantityField";
            this.quantityFieldColumn.Name = "quantityFieldColumn";
            this.quantityFieldColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.quantityFieldColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // unitColumn
            // 
            this.unitColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.unitColumn.FillWeight = 15F;
            this.unitColumn.HeaderText = "Unit";
            this.unitColumn.Name = "unitColumn";
            this.unitColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.unitColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // exportColumn
            // 
            this.exportColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.exportColumn.FillWeight = 8F;
            this.exportColumn.HeaderText = "Export";
            this.exportColumn.Name = "exportColumn";
            this.exportColumn.Width = 62;
            // 
            // groupingActiveColumn
            // 
            this.groupingActiveColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.groupingActiveColumn.FillWeight = 5F;
            this.groupingActiveColumn.HeaderText = "Group";
            this.groupingActiveColumn.Name = "groupingActiveColumn";
            this.groupingActiveColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.groupingActiveColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.groupingActiveColumn.Width = 60;
            // 
            // groupingBtnColumn
            // 
            this.groupingBtnColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle5.Padding = new System.Windows.Forms.Padding(10, 2, 10, 2);
            this.groupingBtnColumn.DefaultCellStyle = dataGridViewCellStyle5;
            this.groupingBtnColumn.FillWeight = 5F;
            this.groupingBtnColumn.HeaderText = "";
            this.groupingBtnColumn.Name = "groupingBtnColumn";
            this.groupingBtnColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.groupingBtnColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.groupingBtnColumn.Width = 61;
            // 
            // groupedByColumn
            // 
            this.groupedByColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.groupedByColumn.FillWeight = 20F;
            this.groupedByColumn.HeaderText = "Grouped by";
            this.groupedByColumn.Name = "groupedByColumn";
            this.groupedByColumn.ReadOnly = true;
            this.groupedByColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // pnlLine
            // 
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLine.Location = new System.Drawing.Point(0, 50);
            this.pnlLine.Margin = new System.Windows.Forms.Padding(0);
            this.pnlLine.Name = "pnlLine";
            this.pnlLine.Size = new System.Drawing.Size(984, 1);
            this.pnlLine.TabIndex = 17;
            // 
            // txtFilter
            // 
            this.txtFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFilter.Location = new System.Drawing.Point(807, 56);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(139, 21);
            this.txtFilter.TabIndex = 20;
            this.txtFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TxtFilter_KeyDown);
            // 
            // btnFilter
            // 
            this.btnFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFilter.Image = ((System.Drawing.Image)(resources.GetObject("btnFilter.Image")));
            this.btnFilter.Location = new System.Drawing.Point(949, 54);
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
            this.label2.Location = new System.Drawing.Point(742, 59);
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
            this.btnTools.Size = new System.Drawing.Size(100, 30);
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
            this.verifyToolStripMenuItem,
            this.toolStripSeparator3,
            this.menuItemizeAll,
            this.menuItemizeNone});
            this.contextMenuTools.Name = "contextMenuTools";
            this.contextMenuTools.Size = new System.Drawing.Size(138, 176);
            // 
            // menuCollapseAll
            // 
            this.menuCollapseAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.objectTypesToolStripMenuItem1,
            this.objectTypesAndMaterialsToolStripMenuItem});
            this.menuCollapseAll.Name = "menuCollapseAll";
            this.menuCollapseAll.Size = new System.Drawing.Size(137, 22);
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
            this.menuExpandAll.Size = new System.Drawing.Size(137, 22);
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
            this.toolStripSeparator2.Size = new System.Drawing.Size(134, 6);
            // 
            // menuSelectAll
            // 
            this.menuSelectAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuSelectAllObjectTypes,
            this.menuSelectAllObjectTypesAndMaterials,
            this.categoryObjectTypesToolStripMenuItem,
            this.categoryObjectTypesAndMaterialsToolStripMenuItem});
            this.menuSelectAll.Name = "menuSelectAll";
            this.menuSelectAll.Size = new System.Drawing.Size(137, 22);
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
            this.menuDeselectAll.Size = new System.Drawing.Size(137, 22);
            this.menuDeselectAll.Text = "&Deselect All";
            this.menuDeselectAll.Click += new System.EventHandler(this.MenuDeselectAll_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(134, 6);
            // 
            // verifyToolStripMenuItem
            // 
            this.verifyToolStripMenuItem.Name = "verifyToolStripMenuItem";
            this.verifyToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.verifyToolStripMenuItem.Text = "&Verify...";
            this.verifyToolStripMenuItem.Click += new System.EventHandler(this.VerifyToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(134, 6);
            // 
            // menuItemizeAll
            // 
            this.menuItemizeAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemizeAllObjectTypes});
            this.menuItemizeAll.Name = "menuItemizeAll";
            this.menuItemizeAll.Size = new System.Drawing.Size(137, 22);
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
            this.menuItemizeNone.Size = new System.Drawing.Size(137, 22);
            this.menuItemizeNone.Text = "Group &none";
            this.menuItemizeNone.Click += new System.EventHandler(this.MenuGroupNone_Click);
            // 
            // cbExportAll
            // 
            this.cbExportAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbExportAll.AutoSize = true;
            this.cbExportAll.Location = new System.Drawing.Point(648, 60);
            this.cbExportAll.Name = "cbExportAll";
            this.cbExportAll.Size = new System.Drawing.Size(72, 17);
            this.cbExportAll.TabIndex = 23;
            this.cbExportAll.Text = "Export All";
            this.cbExportAll.UseVisualStyleBackColor = true;
            this.cbExportAll.CheckedChanged += new System.EventHandler(this.CbExportAll_CheckedChanged);
            // 
            // hideGroupingText
            // 
            this.hideGroupingText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.hideGroupingText.AutoSize = true;
            this.hideGroupingText.Location = new System.Drawing.Point(524, 60);
            this.hideGroupingText.Name = "hideGroupingText";
            this.hideGroupingText.Size = new System.Drawing.Size(118, 17);
            this.hideGroupingText.TabIndex = 24;
            this.hideGroupingText.Text = "Hide Grouping Text";
            this.hideGroupingText.UseVisualStyleBackColor = true;
            this.hideGroupingText.CheckedChanged += new System.EventHandler(this.HideGroupingText_CheckedChanged);
            // 
            // CategoryConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 561);
            this.Controls.Add(this.hideGroupingText);
            this.Controls.Add(this.treeGridView1);
            this.Controls.Add(this.cbExportAll);
            this.Controls.Add(this.btnTools);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnFilter);
            this.Controls.Add(this.txtFilter);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CategoryConfigurationForm";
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
