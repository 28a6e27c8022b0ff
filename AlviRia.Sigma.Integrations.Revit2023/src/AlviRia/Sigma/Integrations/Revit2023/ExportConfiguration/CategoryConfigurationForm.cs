/*
 * Shows an export configuration as a tree grid of categories, their object types, and each type's
 * materials and adjacent elements. Users edit codes, quantity fields, units, export flags and
 * grouping, and the edits are written back into the configuration. The constructor fills the grid
 * and stores each model object in its row's Tag, and every later handler finds the object again
 * through that Tag. Most edits stay in the grid cells until UpdateConfigurationFromForm copies
 * them into the model. Grouping changes and the Hide Grouping Text box change the model objects
 * and _config at once. The Verify window reads rows through GetCategoryConfigLines and jumps back
 * with GotoLine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2026.Grouping;
using ExpandableGridView;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    public partial class CategoryConfigurationForm : Form
    {
        /// <summary>
        /// The configuration shown in the grid. Grouping handlers and
        /// HideGroupingText_CheckedChanged write into it directly, so those changes are already in
        /// the object even if the dialog is cancelled.
        /// </summary>
        private readonly ExportConfiguration _config;
        /// <summary>
        /// Supplies the code lookup dialogs and the Sigma lookup file name. The form only calls it
        /// and never keeps what it returns beyond one use.
        /// </summary>
        private readonly IExportConfigurationData _exportConfigurationData;
        /// <summary>
        /// Cached modeless verify window, created on first use and created again once it has been
        /// disposed.
        /// </summary>
        private VerifyCategoryConfigurationForm _verifyForm;

        /// <summary>
        /// Both arguments are required: a null for either throws ArgumentNullException before any
        /// row is built.
        /// </summary>
        public CategoryConfigurationForm(ExportConfiguration config, IExportConfigurationData exportConfigurationData)
        {
            // This must run first, because PopulateFormFromConfig below reads column indexes and
            // check boxes that InitializeComponent creates.
            InitializeComponent();
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _exportConfigurationData = exportConfigurationData ?? throw new ArgumentNullException(nameof(exportConfigurationData));

            // The grid is filled only here, once per form instance, from the same config that is
            // kept in _config.
            PopulateFormFromConfig(config);
        }

        /// <summary>
        /// Builds one category node per category, one child node per object type, and under each
        /// type one node per material and per adjacent element. Each node's Tag holds the model
        /// object it shows.
        /// </summary>
        private void PopulateFormFromConfig(ExportConfiguration config)
        {
            // A null config leaves the grid empty and the two check boxes unchanged.
            if (config == null) return;

            // These run before the rows are built. Any CheckedChanged work this triggers sees the
            // grid as it was before the loop below fills it.
            cbExportAll.Checked = config.ExportAllCategories;
            hideGroupingText.Checked = config.HideGroupingText;

            treeGridView1.Rows.Clear();

            // Categories are read in descending name order but each is inserted at position 0
            // (index restarts at 0 every pass), so the grid shows them ascending. With "Doors" and
            // "Walls", Walls is inserted first and Doors is then placed above it.
            foreach (var category in config.Categories.Values.OrderByDescending(cat => cat.Name))
            {
                int index = 0;
                var categoryNode = new TreeGridNode();
                treeGridView1.Nodes.Insert(index++, categoryNode);
                categoryNode.Cells[0].Value = $"Category: {category.Name}";
                // The Export cell is a check box because exportColumn is a
                // DataGridViewCheckBoxColumn. Later code casts its Value to bool.
                categoryNode.Cells[exportColumn.Index].Value = category.Export;
                // The plain text column cell is replaced with a check box cell for this row only.
                // A category is shown as grouped when every one of its types groups. All returns
                // true for a category with no types, so such a category starts checked.
                categoryNode.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell {
                    ValueType = typeof(bool),
                    Value = category.ObjectTypes.All(t => t.Value.Grouping)
                };
                // Handlers tell row kinds apart only by this Tag's type: ExportCategory,
                // ExportObjectType, ExportMaterial or ExportAdjacentElement.
                categoryNode.Tag = category;
                categoryNode.DefaultCellStyle.BackColor = Color.LightGray;

                foreach (var type in category.ObjectTypes.Values.OrderBy(o => o.Name))
                {
                    // Computed before the node is built and used for the Grouped by text below.
                    bool anyParamGrouping = type.ParameterGroupings.Any();

                    var typeNode = new TreeGridNode();
                    categoryNode.Nodes.Add(typeNode);
                    typeNode.Cells[0].Value = $"Type: {type.Name}";
                    typeNode.Cells[descriptionColumn.Index].Value = type.Description;
                    typeNode.Cells[primaryCodeColumn.Index].Value = type.Code;
                    typeNode.Cells[exportColumn.Index].Value = type.Export;
                    // Object types keep the quantity field as text. Materials and adjacent
                    // elements below store an enum and show its ToString form.
                    typeNode.Cells[quantityFieldColumn.Index].Value = type.ExportQuantityField;
                    typeNode.Cells[unitColumn.Index].Value = type.ExportUnit;
                    // Every type row gets a grouping check box, even without grouping parameters.
                    // UpdateConfigurationFromForm reads it only when parameters are available.
                    typeNode.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell {
                        ValueType = typeof(bool),
                        Value = type.Grouping
                    };
                    // The "..." button and the Grouped by text appear only for types that offer
                    // grouping parameters. Other types leave the button column as a plain text
                    // cell, so the click handler ignores them.
                    if (type.AvailableGroupingParameters.Any())
                    {
                        typeNode.Cells[groupingBtnColumn.Index].ValueType = typeof(DataGridViewButtonCell);
                        typeNode.Cells[groupingBtnColumn.Index] = new DataGridViewButtonCell { Value = "..." };
                        // Lists the names of the grouping parameters joined by semicolons inside
                        // brackets. For example, groupings on "Type Name" and "Mark" show "[Type
                        // Name;Mark]", and no groupings show an empty cell.
                        typeNode.Cells[groupedByColumn.Index].Value = anyParamGrouping ? "[" + String.Join(";", type.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]" : "";
                        if (!type.Grouping)
                        {
                            // A grey background marks grouping text that is listed but not active.
                            typeNode.Cells[groupedByColumn.Index].Style.BackColor = SystemColors.Control;
                        }
                    }
                    typeNode.Tag = type;

                    // Expanding needs the node to be attached to the grid. A category opens as
                    // soon as any of its types is exported.
                    if (type.Export && categoryNode.DataGridView != null)
                    {
                        categoryNode.Expand();
                    }

                    // Materials are added in descending name order. Unlike categories they are
                    // appended with Add rather than inserted at the front.
                    foreach (var material in type.Materials.Values.OrderByDescending(o => o.Name))
                    {
                        var materialNode = new TreeGridNode();
                        typeNode.Nodes.Add(materialNode);
                        materialNode.Cells[0].Value = $"Material: {material.Name}";
                        materialNode.Cells[descriptionColumn.Index].Value = material.Description;
                        materialNode.Cells[primaryCodeColumn.Index].Value = material.Code;
                        materialNode.Cells[exportColumn.Index].Value = material.Export;
                        // The enum is stored as text here, and UpdateConfigurationFromForm parses
                        // it back with ToLower. Area becomes "Area" here and "area" there.
                        materialNode.Cells[quantityFieldColumn.Index].Value = material.ExportQuantityField.ToString();
                        materialNode.Cells[unitColumn.Index].Value = material.ExportUnit;
                        materialNode.Tag = material;

                        // A type node opens when any of its materials or adjacent elements is
                        // exported, matching how categories open for exported types.
                        if (material.Export && typeNode.DataGridView != null)
                        {
                            typeNode.Expand();
                        }
                    }

                    // Adjacent elements share the type node with materials and use the same
                    // columns. Their quantity field is a separate enum, parsed back in
                    // UpdateConfigurationFromForm.
                    foreach (var adjacentElement in type.AdjacentElements.Values.OrderByDescending(ae => ae.Name))
                    {
                        var adjacentElementNode = new TreeGridNode();
                        typeNode.Nodes.Add(adjacentElementNode);
                        adjacentElementNode.Cells[0].Value = $"Adjacent: {adjacentElement.Name}";
                        adjacentElementNode.Cells[descriptionColumn.Index].Value = adjacentElement.Description;
                        adjacentElementNode.Cells[primaryCodeColumn.Index].Value = adjacentElement.Code;
                        adjacentElementNode.Cells[exportColumn.Index].Value = adjacentElement.Export;
                        adjacentElementNode.Cells[quantityFieldColumn.Index].Value = adjacentElement.ExportQuantityField.ToString();
                        adjacentElementNode.Cells[unitColumn.Index].Value = adjacentElement.ExportUnit;
                        adjacentElementNode.Tag = adjacentElement;

                        if (adjacentElement.Export && typeNode.DataGridView != null)
                        {
                            typeNode.Expand();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Space in the tree column toggles the current row open or shut through the recursive
        /// search in ExpandCollapseGridNode.
        /// </summary>
        private void TreeGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && treeGridView1.CurrentCell.ColumnIndex == 0)
            {
                ExpandCollapseGridNode(treeGridView1.CurrentRow.RowIndex, false);
            }
        }

        /// <summary>
        /// Handles clicks on the Export check box, the Group check box and the grouping "..."
        /// button. The grid's EditMode is EditProgrammatically, so every check box change goes
        /// through here rather than in-cell editing.
        /// </summary>
        private void TreeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && treeGridView1.Rows[e.RowIndex] is TreeGridNode node)
            {
                if (e.ColumnIndex == exportColumn.Index && node != null)
                {
                    if (node.Cells[exportColumn.Index] is DataGridViewCheckBoxCell exportChk)
                    {
                        // The new state is the opposite of the current one, with null counted as
                        // unchecked: a null or false cell becomes true, and true becomes false.
                        bool next = !(exportChk.Value != null && (bool)exportChk.Value);
                        // Only a category click cascades down to its children. Clicking any other
                        // row sets just that row's box, because recurse is false.
                        if (node.Tag is ExportCategory)
                            ToggleNodesExportSelection(node, next, true);
                        else
                            ToggleNodesExportSelection(node, next, false);
                        return;
                    }
                }

                if (e.ColumnIndex == groupingActiveColumn.Index)
                {
                    if (node.Cells[groupingActiveColumn.Index] is DataGridViewCheckBoxCell chk)
                    {
                        // Same toggle rule as Export: a null or false box becomes checked. Passing
                        // true lets a category cascade to its types and lets an unchecked type
                        // clear its category.
                        ToggleNodesGroupSelection(node, chk.Value == null || !(bool)chk.Value, true);
                    }
                    return;
                }

                // Only type rows that offer grouping parameters received a button cell in
                // PopulateFormFromConfig, so other rows never reach the dialog.
                if (e.ColumnIndex == groupingBtnColumn.Index && node.Cells[groupingBtnColumn.Index] is DataGridViewButtonCell)
                {
                    if (node.Tag is ExportObjectType exportObjectType)
                    {
                        // The dialog edits the ExportObjectType directly. On success the row is
                        // refreshed from the object's Grouping and ParameterGroupings rather than
                        // from the dialog.
                        using (var dialog = new Grouping.GroupingConfiguration(exportObjectType))
                        {
                            if (dialog.ShowDialog() == true)
                            {
                                (node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell).Value = exportObjectType.Grouping;
                                DataGridViewTextBoxCell parametersGrouping = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                                parametersGrouping.Value = "[" + String.Join(";", exportObjectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                                // A successful dialog always shows the text as active (white),
                                // even if the dialog left Grouping off.
                                parametersGrouping.Style.BackColor = Color.White;
                            }
                            dialog.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the code lookup for a type or material row and, on OK, writes the chosen code into
        /// the Code/Keynote cell. Other row kinds do nothing.
        /// </summary>
        private void ShowElementPropertiesLookupForm(int columnIndex, int rowIndex)
        {
            object rowsObject = treeGridView1.Rows[rowIndex].Tag;

            if (rowsObject is ExportObjectType exportObjectType)
            {
                DataGridViewRow dataGridViewRow = treeGridView1.Rows[rowIndex];

                // The current code is passed as the starting value, with an empty cell passed as
                // "". A type lookup also receives the configured cost reference parameter, and a
                // material lookup does not.
                using (LookupFileForm dialog = _exportConfigurationData.DisplayElementPropertyLookupForm(exportObjectType, _config.ObjectTypeCostReferenceParameter, dataGridViewRow.Cells[primaryCodeColumn.Index].Value == null ? "" : dataGridViewRow.Cells[primaryCodeColumn.Index].Value.ToString()))
                {
                    // The lookup provider may return no dialog. In that case nothing is shown and
                    // the row is left as is.
                    if (dialog != null)
                    {
                        dialog.Text = $"{exportObjectType.Name}: {_config.ObjectTypeCostReferenceParameter.ToString()}";

                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            dataGridViewRow.Cells[primaryCodeColumn.Index].Value = dialog.FormResult.PrimaryParameterValue;

                            // The description is copied only when the secondary parameter's name
                            // ends with "Description", ignoring case. "Type Description" qualifies
                            // and "Comments" does not.
                            if (dialog.FormResult.SecondaryParameterName.EndsWith("Description", StringComparison.InvariantCultureIgnoreCase))
                            {
                                dataGridViewRow.Cells[descriptionColumn.Index].Value = dialog.FormResult.SecondaryParameterValue;
                            }
                        }
                    }
                }
            }
            else if (rowsObject is ExportMaterial exportMaterial)
            {
                // Same flow as for object types, titled with the material name and "Keynote".
                DataGridViewRow dataGridViewRow = treeGridView1.Rows[rowIndex];

                using (LookupFileForm dialog = _exportConfigurationData.DisplayElementPropertyLookupForm(exportMaterial, dataGridViewRow.Cells[primaryCodeColumn.Index].Value == null ? "" : dataGridViewRow.Cells[primaryCodeColumn.Index].Value.ToString()))
                {
                    if (dialog != null)
                    {
                        dialog.Text = $"{exportMaterial.Name}: Keynote";

                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            dataGridViewRow.Cells[primaryCodeColumn.Index].Value = dialog.FormResult.PrimaryParameterValue;

                            if (dialog.FormResult.SecondaryParameterName.EndsWith("Description", StringComparison.InvariantCultureIgnoreCase))
                            {
                                dataGridViewRow.Cells[descriptionColumn.Index].Value = dialog.FormResult.SecondaryParameterValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the search from the top-level nodes. The result is true when a node at rowIndex
        /// was found.
        /// </summary>
        private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly)
        {
            return ExpandCollapseGridNode(treeGridView1.Nodes, rowIndex, expandOnly);
        }

        /// <summary>
        /// Depth-first search for the node whose RowIndex matches. With expandOnly the node is
        /// always expanded, otherwise its state flips. It stops at the first match, so deeper
        /// subtrees are not visited after a hit.
        /// </summary>
        private bool ExpandCollapseGridNode(TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeGridNode node = nodes[i];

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

                if (ExpandCollapseGridNode(node.Nodes, rowIndex, expandOnly))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the grid back into the model objects held in the row Tags. The parameter _config
        /// hides the field of the same name, so the Sigma file reset below acts on the
        /// configuration that was passed in.
        /// </summary>
        internal void UpdateConfigurationFromForm(ExportConfiguration _config)
        {
            _config.ExportAllCategories = cbExportAll.Checked;

            foreach (DataGridViewRow gridRow in GetAllGridRows())
            {
                object rowObject = gridRow.Tag;

                if (rowObject is ExportCategory category)
                {
                    // With Export All checked every category, type, material and adjacent element
                    // is saved as exported, whatever its own box shows.
                    category.Export = cbExportAll.Checked || (bool)gridRow.Cells[exportColumn.Index].Value;
                }

                if (rowObject is ExportObjectType exportObjectType)
                {
                    exportObjectType.Description = gridRow.Cells[descriptionColumn.Index].Value.ToString();
                    // An empty code cell is saved as "". The description and quantity field cells
                    // are read without such a default.
                    exportObjectType.Code = gridRow.Cells[primaryCodeColumn.Index].Value == null ? "" : gridRow.Cells[primaryCodeColumn.Index].Value.ToString();
                    exportObjectType.Export = cbExportAll.Checked || (bool)gridRow.Cells[exportColumn.Index].Value;
                    exportObjectType.ExportQuantityField = gridRow.Cells[quantityFieldColumn.Index].Value?.ToString();
                    // The unit text is turned into the export unit by
                    // ExportConfiguration.StringToExportUnit. An empty cell passes null to it.
                    exportObjectType.ExportUnit = ExportConfiguration.StringToExportUnit(gridRow.Cells[unitColumn.Index].Value?.ToString());

                    // Types without grouping parameters keep their model Grouping flag, whatever
                    // their check box shows.
                    if (exportObjectType.AvailableGroupingParameters.Any())
                    {
                        // Grouping can differ from the model here because the category cascade and
                        // Group All change only the check boxes. This is where those edits reach
                        // the model.
                        bool grouping = (bool)gridRow.Cells[groupingActiveColumn.Index].Value;
                        if (exportObjectType.Grouping != grouping)
                        {
                            exportObjectType.Grouping = grouping;

                            // Force Sigma configuration file to (re)generate.
                            if (_config.UpdateSigmaFile)
                            {
                                // Clearing the file name and turning off UpdateSigmaFile makes the
                                // next export produce a new Sigma file rather than update the old
                                // one.
                                _config.SigmaFileName = String.Empty;
                                _config.UpdateSigmaFile = false;
                            }
                        }
                    }
                }

                if (rowObject is ExportMaterial exportMaterial)
                {
                    exportMaterial.Description = gridRow.Cells[descriptionColumn.Index].Value.ToString();
                    exportMaterial.Code = gridRow.Cells[primaryCodeColumn.Index].Value == null ? "" : gridRow.Cells[primaryCodeColumn.Index].Value.ToString();
                    exportMaterial.Export = cbExportAll.Checked || (bool)gridRow.Cells[exportColumn.Index].Value;

                    // Matching ignores case: "Volume" becomes "volume" and maps to Volume. Any
                    // other text, including a parameter name chosen from the material lookup, maps
                    // to Undefined.
                    switch (gridRow.Cells[quantityFieldColumn.Index].Value.ToString().ToLower())
                    {
                        case "area":
                            exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Area;
                            break;
                        case "volume":
                            exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Volume;
                            break;
                        default:
                            exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Undefined;
                            break;
                    }

                    exportMaterial.ExportUnit = ExportConfiguration.StringToExportUnit(gridRow.Cells[unitColumn.Index].Value?.ToString());
                }

                if (rowObject is ExportAdjacentElement exportAdjacentElement)
                {
                    exportAdjacentElement.Description = gridRow.Cells[descriptionColumn.Index].Value.ToString();
                    // Unlike the type and material branches, an empty code cell is not turned into
                    // "" here.
                    exportAdjacentElement.Code = gridRow.Cells[primaryCodeColumn.Index].Value.ToString();
                    exportAdjacentElement.Export = cbExportAll.Checked || (bool)gridRow.Cells[exportColumn.Index].Value;

                    // Adjacent elements accept only length or area. Anything else is saved as
                    // Undefined.
                    switch (gridRow.Cells[quantityFieldColumn.Index].Value.ToString().ToLower())
                    {
                        case "length":
                            exportAdjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Length;
                            break;
                        case "area":
                            exportAdjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Area;
                            break;
                        default:
                            exportAdjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Undefined;
                            break;
                    }

                    exportAdjacentElement.ExportUnit = ExportConfiguration.StringToExportUnit(gridRow.Cells[unitColumn.Index].Value?.ToString());
                }
            }
        }

        /// <summary>
        /// The three text-button columns each open their own lookup. Clicks in other columns are
        /// ignored.
        /// </summary>
        private void TreeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e)
        {
            if (e.ColumnIndex == primaryCodeColumn.Index)
            {
                ShowElementPropertiesLookupForm(e.ColumnIndex, e.RowIndex);
            }
            else if (e.ColumnIndex == quantityFieldColumn.Index)
            {
                ShowQuantityFieldLookup(e.ColumnIndex, e.RowIndex);
            }
            else if (e.ColumnIndex == unitColumn.Index)
            {
                ShowUnitFieldLookup(e.ColumnIndex, e.RowIndex);
            }
        }

        /// <summary>
        /// Offers the units of the parameter named in the row's quantity field, for type and
        /// material rows only.
        /// </summary>
        private void ShowUnitFieldLookup(int columnIndex, int rowIndex)
        {
            DataGridViewRow dataGridViewRow = treeGridView1.Rows[rowIndex];
            object rowObject = dataGridViewRow.Tag;

            if (rowObject is ExportObjectType exportObjectType)
            {
                using (LookupForm dialog = new LookupForm())
                {
                    // The cell is taken before the dialog opens so the chosen value can be written
                    // back after it closes.
                    DataGridViewTextBoxCell cell = dataGridViewRow.Cells[unitColumn.Index] as DataGridViewTextBoxCell;

                    // The wait cursor covers only filling the list. The finally block restores it
                    // before the modal dialog is shown.
                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        // Places the dialog's top-left corner at the bottom-left of the unit cell,
                        // converted from grid to screen coordinates.
                        Rectangle rect = treeGridView1.GetCellDisplayRectangle(unitColumn.Index, rowIndex, false);
                        Point point = new Point(rect.Left, rect.Bottom);
                        var xy = treeGridView1.PointToScreen(point);
                        dialog.Left = xy.X;
                        dialog.Top = xy.Y;

                        var quantityField = dataGridViewRow.Cells[quantityFieldColumn.Index].Value?.ToString();

                        foreach (var revitParameter in exportObjectType.AvailableParameters.Values)
                        {
                            // The first parameter whose name equals the quantity field, ignoring
                            // case, supplies the units. With no match, or an empty quantity field,
                            // the list stays empty.
                            if (String.Compare(revitParameter.Name, quantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                foreach (var unit in revitParameter.AvailableUnits)
                                {
                                    dialog.AddText(unit.ToString());
                                }

                                break;
                            }
                        }

                        if (cell.Value != null)
                        {
                            // Preselects the current unit so the dialog opens on it.
                            dialog.SelectedText = cell.Value.ToString();
                        }
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // Only OK writes back. The model unit is updated later by
                        // UpdateConfigurationFromForm.
                        cell.Value = dialog.SelectedText;
                    }
                }
            }
            else if (rowObject is ExportMaterial exportMaterial)
            {
                using (LookupForm dialog = new LookupForm())
                {
                    DataGridViewTextBoxCell cell = dataGridViewRow.Cells[unitColumn.Index] as DataGridViewTextBoxCell;

                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        Rectangle rect = treeGridView1.GetCellDisplayRectangle(unitColumn.Index, rowIndex, false);
                        Point point = new Point(rect.Left, rect.Bottom);
                        var xy = treeGridView1.PointToScreen(point);
                        dialog.Left = xy.X;
                        dialog.Top = xy.Y;

                        // Same as for types, except the quantity field text is read without a null
                        // check.
                        var quantityField = dataGridViewRow.Cells[quantityFieldColumn.Index].Value.ToString();

                        foreach (var revitParameter in exportMaterial.AvailableParameters.Values)
                        {
                            if (String.Compare(revitParameter.Name, quantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                foreach (var unit in revitParameter.AvailableUnits)
                                {
                                    dialog.AddText(unit.ToString());
                                }

                                break;
                            }
                        }

                        if (cell.Value != null)
                        {
                            dialog.SelectedText = cell.Value.ToString();
                        }
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        cell.Value = dialog.SelectedText;
                    }
                }
            }
        }

        /// <summary>
        /// Offers quantity fields for the row's kind: filtered parameters for types, every
        /// parameter for materials, and fixed entries for adjacent elements.
        /// </summary>
        private void ShowQuantityFieldLookup(int columnIndex, int rowIndex)
        {
            DataGridViewRow dataGridViewRow = treeGridView1.Rows[rowIndex];
            object rowObject = dataGridViewRow.Tag;

            if (rowObject is ExportObjectType exportObjectType)
            {
                using (LookupForm dialog = new LookupForm())
                {
                    DataGridViewTextBoxCell cell = dataGridViewRow.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;
                    // Only the type branch uses the unit cell, because only there does a new
                    // quantity field reset the unit.
                    DataGridViewTextBoxCell unitCell = dataGridViewRow.Cells[unitColumn.Index] as DataGridViewTextBoxCell;

                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        Rectangle rect = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);
                        Point point = new Point(rect.Left, rect.Bottom);
                        var xy = treeGridView1.PointToScreen(point);
                        dialog.Left = xy.X;
                        dialog.Top = xy.Y;

                        foreach (var revitParameter in exportObjectType.AvailableParameters.Values)
                        {
                            // Type parameters are listed only when the configured quantity field
                            // rules accept their name.
                            if (_config.QuantityFields.IsValid(revitParameter.Name))
                            {
                                dialog.AddText(revitParameter.Name);
                            }
                        }

                        if (cell.Value != null)
                        {
                            dialog.SelectedText = cell.Value.ToString();
                        }
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // A different field, ignoring case, resets the unit to "Default", because
                        // units belong to the chosen field. Changing "Area" to "Volume" resets it,
                        // and "area" to "Area" does not.
                        if (String.Compare(cell.Value?.ToString(), dialog.SelectedText, StringComparison.InvariantCultureIgnoreCase) != 0)
                        {
                            unitCell.Value = "Default";
                        }

                        cell.Value = dialog.SelectedText;
                    }
                }
            }
            else if (rowObject is ExportMaterial exportMaterial)
            {
                using (LookupForm dialog = new LookupForm())
                {
                    DataGridViewTextBoxCell cell = dataGridViewRow.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;

                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        Rectangle rect = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);
                        Point point = new Point(rect.Left, rect.Bottom);
                        var xy = treeGridView1.PointToScreen(point);
                        dialog.Left = xy.X;
                        dialog.Top = xy.Y;

                        // Every material parameter name is offered. UpdateConfigurationFromForm
                        // later keeps only area or volume and saves any other name as Undefined.
                        foreach (var revitParameter in exportMaterial.AvailableParameters.Values)
                        {
                            dialog.AddText(revitParameter.Name);
                        }

                        if (cell.Value != null)
                        {
                            dialog.SelectedText = cell.Value.ToString();
                        }
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        cell.Value = dialog.SelectedText;
                    }
                }
            }
            else if (rowObject is ExportAdjacentElement exportAdjacentElement)
            {
                using (LookupForm dialog = new LookupForm())
                {
                    DataGridViewTextBoxCell cell = dataGridViewRow.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;

                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        Rectangle rect = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);
                        Point point = new Point(rect.Left, rect.Bottom);
                        var xy = treeGridView1.PointToScreen(point);
                        dialog.Left = xy.X;
                        dialog.Top = xy.Y;

                        // The choices depend only on the element's Id: 1 offers "Length" and 2
                        // offers "Area". Any other Id gives an empty list.
                        if (exportAdjacentElement.Id == 1)
                        {
                            dialog.AddText("Length");
                        }

                        if (exportAdjacentElement.Id == 2)
                        {
                            dialog.AddText("Area");
                        }

                        if (cell.Value != null)
                        {
                            dialog.SelectedText = cell.Value.ToString();
                        }
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        cell.Value = dialog.SelectedText;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the cell's text button only on type and material rows, so category and adjacent
        /// element rows never show one.
        /// </summary>
        private void TreeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = treeGridView1.Rows[e.RowIndex];

            if (row.Cells[e.ColumnIndex] is DataGridViewTextButtonCell cell)
            {
                cell.ShowButton = row.Tag is ExportObjectType || row.Tag is ExportMaterial;
            }
        }

        /// <summary>
        /// DialogResult is set only after verification passes. Setting it on a modal form closes
        /// the form, so a failed check keeps the dialog open.
        /// </summary>
        private void BtnOK_Click(object sender, EventArgs e)
        {
            if (VerifyFormData())
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Checks exported rows in tree order and stops at the first type or material that has no
        /// quantity field. Category and adjacent element rows are not checked.
        /// </summary>
        private bool VerifyFormData()
        {
            // Verify that an objectType export also has a quantity field specified
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                bool export = row.Cells[exportColumn.Index].Value != null && (bool)row.Cells[exportColumn.Index].Value;
                string quantityField = row.Cells[quantityFieldColumn.Index].Value == null ? "" : (string)row.Cells[quantityFieldColumn.Index].Value;

                if (export && String.IsNullOrEmpty(quantityField) && IsObjectTypeOrMaterialAtRow(row))
                {
                    var treeText = (string)row.Cells[treeColumn.Index].Value;
                    // Answering Yes accepts the whole form straight away, so later rows with the
                    // same problem are not asked about.
                    if (MessageBox.Show($"'{treeText}' is exported, but there is no quantity field specified. Elements of this type will therefore not be exported to Sigma.\n\nContinue anyway?", "Sigma Revit Integration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        return true;
                    }
                    // Answering No moves the focus to the empty quantity field and keeps the
                    // dialog open.
                    treeGridView1.CurrentCell = row.Cells[quantityFieldColumn.Index];
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Category and adjacent element rows return false, so VerifyFormData lets them through
        /// without a quantity field.
        /// </summary>
        private bool IsObjectTypeOrMaterialAtRow(DataGridViewRow row)
        {
            var tag = row.Tag;

            return tag is ExportObjectType || tag is ExportMaterial;
        }

        private void BtnFilter_Click(object sender, EventArgs e)
        {
            Search(txtFilter.Text);
        }

        /// <summary>
        /// Recurses to the root before expanding, so each ancestor is expanded before its child. A
        /// node can only open once its parents are open.
        /// </summary>
        private void ExpandNodeRecursivelyFromTop(TreeGridNode node)
        {
            if (node == null) return;

            ExpandNodeRecursivelyFromTop(node.Parent);
            node.Expand();
        }

        /// <summary>
        /// Hides every node whose tree text does not match the pattern (ignoring case) and shows
        /// each matching node with all its ancestors.
        /// </summary>
        private void Search(string searchFor)
        {
            Regex regex;
            try
            {
                regex = new Regex(searchFor, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }
            catch (ArgumentException)
            {
                // Text that is not a valid regular expression, such as "[", ends the search and
                // leaves visibility unchanged.
                return;
            }
            // GetAllGridRows lists parents before children. A category that does not match is
            // hidden first and then shown again when one of its types matches.
            foreach (TreeGridNode node in GetAllGridRows())
            {
                string text = node.Cells[treeColumn.Index].Value == null ? "" : (string)node.Cells[treeColumn.Index].Value;
                // Matches anywhere in the text, so "wall" matches "Category: Walls". An empty
                // pattern matches every row.
                if (!regex.IsMatch(text))
                {
                    node.Visible = false;
                }
                else
                {
                    for (TreeGridNode temp = node; temp != null; temp = temp.Parent)
                    {
                        temp.Visible = true;
                        // An empty search shows everything again but expands nothing. A real
                        // search also opens the path down to each match.
                        if (!String.IsNullOrEmpty(searchFor))
                        {
                            ExpandNodeRecursivelyFromTop(temp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns every node in pre-order, each parent followed by its subtree. It walks the node
        /// collections rather than the grid's Rows.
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
        /// Nodes hidden by an earlier search become visible again when their parent is expanded.
        /// </summary>
        private void TreeGridView1_NodeExpanding(object sender, ExpandingEventArgs e)
        {
            foreach (TreeGridNode node in e.Node.Nodes)
            {
                node.Visible = true;
            }
        }

        /// <summary>
        /// Enter in the filter box runs the same search as the filter button. Marking the key
        /// handled stops further processing of that key.
        /// </summary>
        private void TxtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                Search(txtFilter.Text);
                e.Handled = true;
            }
        }

        private void BtnTools_Click(object sender, EventArgs e)
        {
            // Opens the tools menu just below the button's bottom edge.
            contextMenuTools.Show(btnTools, 0, btnTools.Height);
        }

        /// <summary>
        /// Checks Export on every object type and leaves categories, materials and adjacent
        /// elements alone.
        /// </summary>
        private void MenuSelectAllObjectTypes_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode node in GetAllGridRows())
            {
                if (node.Tag is ExportObjectType)
                {
                    DataGridViewCheckBoxCell checkBoxCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkBoxCell != null)
                    {
                        // A collapsed category is opened so the newly checked type can be seen.
                        // The DataGridView check skips nodes that are not attached to the grid.
                        if (node.Parent != null && node.Parent.DataGridView != null && !node.Parent.IsExpanded)
                        {
                            node.Parent.Expand();
                        }

                        checkBoxCell.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Checks Export on categories, types and materials, and leaves adjacent elements
        /// unchanged. Export All uses the same routine.
        /// </summary>
        private void MenuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode node in GetAllGridRows())
            {
                if (node.Tag is ExportObjectType || node.Tag is ExportMaterial || node.Tag is ExportCategory)
                {
                    DataGridViewCheckBoxCell checkBoxCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkBoxCell != null)
                    {
                        // Category rows are excluded from expanding their parent, so only types
                        // and materials open the node above them.
                        if (node.Parent != null && node.Parent.DataGridView != null && !node.Parent.IsExpanded && !(node.Tag is ExportCategory))
                        {
                            node.Parent.Expand();
                        }
                        checkBoxCell.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Works on the category that holds the current row. It checks the category and each of its
        /// direct types without cascading, so materials are left as they are.
        /// </summary>
        private void CategoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeGridNode categoryNode = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(categoryNode, true, false);
            foreach (TreeGridNode subnode in categoryNode.Nodes)
            {
                if (subnode.Tag is ExportObjectType)
                {
                    ToggleNodesExportSelection(subnode, true, false);
                }
            }
        }

        /// <summary>
        /// Cascading from the category also checks every material under each of its types.
        /// </summary>
        private void CategoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeGridNode categoryNode = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(categoryNode, true, true);
        }

        /// <summary>
        /// Clears Export on every row that has a check box, adjacent elements included.
        /// </summary>
        private void MenuDeselectAll_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode node in GetAllGridRows())
            {
                DataGridViewCheckBoxCell checkBoxCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (checkBoxCell != null)
                {
                    checkBoxCell.Value = false;
                }
            }
        }

        /// <summary>
        /// Clears only categories, types and materials. Export All uses it when unchecked, so
        /// adjacent elements keep their state.
        /// </summary>
        private void MenuDeselectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode node in GetAllGridRows())
            {
                if (node.Tag is ExportObjectType || node.Tag is ExportMaterial || node.Tag is ExportCategory)
                {
                    DataGridViewCheckBoxCell checkBoxCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkBoxCell != null)
                    {
                        checkBoxCell.Value = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets one node's Export box and, when recurse is true, spreads the change. Unchecking a
        /// type or material clears its parent, and checking a type checks its materials. A category
        /// passes the change to each type and material child.
        /// </summary>
        private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            object tag = node.Tag;

            DataGridViewCheckBoxCell checkBoxCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
            if (checkBoxCell != null)
            {
                // The node's own box is always set before any spreading, whatever recurse is.
                checkBoxCell.Value = checkValue;
            }

            // Only toggle parents...
            if (!recurse)
            {
                return;
            }

            if (tag is ExportObjectType || tag is ExportMaterial)
            {
                if (!checkValue)
                {
                    // The parent is cleared without cascading, so only the parent's own box
                    // changes. A checked category cannot stay above an unchecked type, and a type
                    // cannot stay checked above an unchecked material.
                    ToggleNodesExportSelection(node.Parent, checkValue, false);
                }

                // Only checking spreads down. Unchecking a type leaves its materials' boxes as
                // they were.
                if (tag is ExportObjectType && checkValue)
                {
                    foreach (TreeGridNode subnode in node.Nodes)
                    {
                        if (subnode.Tag is ExportMaterial)
                        {
                            ToggleNodesExportSelection(subnode, checkValue, false);
                        }
                    }
                }
            }
            else
            {
                // Reached for category nodes. For example, checking a category with type T and
                // material M sets the category, then T and then M to true.
                foreach (TreeGridNode subnode in node.Nodes)
                {
                    tag = subnode.Tag;
                    if (tag is ExportObjectType || tag is ExportMaterial)
                    {
                        checkBoxCell = subnode.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                        if (checkBoxCell != null)
                        {
                            if (subnode.Parent != null && subnode.Parent.DataGridView != null && !subnode.Parent.IsExpanded)
                            {
                                subnode.Parent.Expand();
                            }

                            // The && binds tighter than ||. When this runs from a category,
                            // recurse is true, so it reduces to !checkValue and boxes are set
                            // directly only when unchecking. The recursive call below sets them in
                            // either case.
                            if (!recurse && tag is ExportObjectType || !checkValue)
                            {
                                checkBoxCell.Value = checkValue;
                            }
                        }

                        // Second run, handle materials on ObjectTypes
                        if (recurse)
                        {
                            // For a type, this sets its own box, checks its materials when
                            // checking and, when unchecking, clears its category again.
                            ToggleNodesExportSelection(subnode, checkValue, recurse);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets a node's Group box and keeps the type's Grouping flag and Grouped by text in step.
        /// A category cascades to its types, and an unchecked type clears its category's box.
        /// </summary>
        private void ToggleNodesGroupSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            object tag = node.Tag;

            // Materials and adjacent elements have no grouping, so the call ends with nothing
            // changed.
            if (tag is ExportMaterial || tag is ExportAdjacentElement)
            {
                return;
            }

            DataGridViewCheckBoxCell checkBoxCell = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
            if (checkBoxCell != null)
            {
                checkBoxCell.Value = checkValue;
            }

            ExportObjectType exportObjectType = node.Tag as ExportObjectType;
            if (exportObjectType != null)
            {
                // Only a real change to Grouping resets the Sigma file name, the same reset that
                // UpdateConfigurationFromForm performs.
                if (exportObjectType.Grouping != (bool)checkBoxCell.Value)
                {
                    exportObjectType.Grouping = (bool)checkBoxCell.Value;

                    // Force Sigma configuration file to (re)generate.
                    if (_config.UpdateSigmaFile)
                    {
                        _config.SigmaFileName = String.Empty;
                        _config.UpdateSigmaFile = false;
                    }
                }
                DataGridViewTextBoxCell parametersGrouping = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                // Make sure some type of grouping exists.
                if ((bool)checkBoxCell.Value)
                {
                    // Turning grouping on with no groupings adds a default: grouping on the "Type
                    // Name" parameter with the single value "*", if the type offers that
                    // parameter. Without it the text stays as it was.
                    if (exportObjectType.ParameterGroupings.Any())
                    {
                        parametersGrouping.Value = "[" + String.Join(";", exportObjectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                    }
                    else
                    {
                        Parameter parameter = exportObjectType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                        if (parameter != null)
                        {
                            exportObjectType.ParameterGroupings.Add((parameter, new List<string> { "*" }));
                            parametersGrouping.Value = $"[{parameter.Definition.Name}]";
                        }
                    }
                    parametersGrouping.Style.BackColor = Color.White;
                }
                else
                {
                    // Turning grouping off clears the text but keeps ParameterGroupings, so
                    // turning it on again lists the same names.
                    parametersGrouping.Value = "";
                    parametersGrouping.Style.BackColor = SystemColors.Control;
                }
            }

            // Only toggle parents...
            if (!recurse)
            {
                return;
            }

            if (tag is ExportObjectType)
            {
                if (!checkValue)
                {
                    // The category is changed without cascading, so its other types keep their
                    // boxes.
                    ToggleNodesGroupSelection(node.Parent, checkValue, false);
                }
            }
            else
            {
                // Types under a category get their box and text updated here, but their Grouping
                // flag is left for UpdateConfigurationFromForm to read back from the box.
                foreach (TreeGridNode subnode in node.Nodes)
                {
                    tag = subnode.Tag;
                    if (tag is ExportObjectType exportObjectType1)
                    {
                        checkBoxCell = subnode.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                        if (checkBoxCell != null)
                        {
                            if (subnode.Parent != null && subnode.Parent.DataGridView != null && !subnode.Parent.IsExpanded)
                            {
                                subnode.Parent.Expand();
                            }
                            checkBoxCell.Value = checkValue;
                            DataGridViewTextBoxCell parametersGrouping = subnode.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                            // Make sure some type of grouping exists.
                            if ((bool)checkBoxCell.Value)
                            {
                                if (exportObjectType1.ParameterGroupings.Any())
                                {
                                    parametersGrouping.Value = "[" + String.Join(";", exportObjectType1.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                                }
                                else
                                {
                                    Parameter parameter = exportObjectType1.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                                    if (parameter != null)
                                    {
                                        // Same default "Type Name" grouping as for a single type.
                                        // It is added to the model at once, even before OK.
                                        exportObjectType1.ParameterGroupings.Add((parameter, new List<string> { "*" }));
                                        parametersGrouping.Value = $"[{parameter.Definition.Name}]";
                                    }
                                }
                                parametersGrouping.Style.BackColor = Color.White;
                            }
                            else
                            {
                                parametersGrouping.Value = "";
                                parametersGrouping.Style.BackColor = SystemColors.Control;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up from the given node until it reaches a node tagged as a category. The node
        /// passed in is returned unchanged when it is a category itself.
        /// </summary>
        private TreeGridNode FindCategoryNode(TreeGridNode node)
        {
            object tag = node.Tag;
            while (!(tag is ExportCategory))
            {
                node = node.Parent;
                tag = node.Tag;
            }

            return node;
        }

        /// <summary>
        /// Opens the verify window without blocking and reuses it while it is alive, bringing it to
        /// the front if it is already showing.
        /// </summary>
        private void VerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_verifyForm == null || _verifyForm.IsDisposed)
            {
                _verifyForm = new VerifyCategoryConfigurationForm(this, _config);
            }

            // The lookup file name is taken from the first category's first object type. With no
            // categories, or no types in the first category, the window keeps whatever name it
            // had.
            if (_config.Categories.Count > 0 && _config.Categories.Values.First().ObjectTypes.Count > 0)
            {
                string sigmaLookupFile = _exportConfigurationData.GetLookupSigmaFileName(_config.Categories.Values.First().ObjectTypes.Values.First(), _config.ObjectTypeCostReferenceParameter);
                _verifyForm.SigmaLookupFileName = sigmaLookupFile;
            }

            if (_verifyForm.Visible)
            {
                _verifyForm.Activate();
            }
            else
            {
                // Showing with this form as owner keeps the verify window above it.
                _verifyForm.Show(this);
            }
        }

        /// <summary>
        /// Takes a snapshot of every node's cells for the verify window. Empty cells become "" and
        /// an empty Export cell becomes false. Node is kept so GotoLine can return to the row.
        /// </summary>
        internal List<CategoryConfigLine> GetCategoryConfigLines()
        {
            List<CategoryConfigLine> lines = new List<CategoryConfigLine>();

            foreach (TreeGridNode node in GetAllGridRows())
            {
                CategoryConfigLine line = new CategoryConfigLine
                {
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
        /// Opens every ancestor of the line's node, scrolls the node to the top, then selects its
        /// Code/Keynote cell. The ancestors must be open first, because the row's position is read
        /// after that.
        /// </summary>
        internal void GotoLine(CategoryConfigLine line)
        {
            for (TreeGridNode parentNode = line.Node.Parent; parentNode != null; parentNode = parentNode.Parent)
            {
                parentNode.Expand();
            }

            treeGridView1.FirstDisplayedScrollingRowIndex = line.Node.RowIndex;
            // Refresh redraws after the scroll before the current cell is moved.
            treeGridView1.Refresh();
            treeGridView1.CurrentCell = line.Node.Cells[primaryCodeColumn.Index];
            line.Node.Selected = true;
        }

        /// <summary>
        /// Checks Group on every object type and fills its text, adding the default "Type Name"
        /// grouping where none exists. The Grouping flag itself changes only when
        /// UpdateConfigurationFromForm reads the boxes.
        /// </summary>
        private void MenuGroupAllOnObjectTypeName_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode node in GetAllGridRows())
            {
                object tag = node.Tag;

                if (tag is ExportObjectType)
                {
                    DataGridViewCheckBoxCell checkBoxCell = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkBoxCell != null)
                    {
                        checkBoxCell.Value = true;
                        DataGridViewTextBoxCell parametersGrouping = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                        ExportObjectType exportObjectType1 = tag as ExportObjectType;
                        if (exportObjectType1.ParameterGroupings.Any())
                        {
                            parametersGrouping.Value = "[" + String.Join(";", exportObjectType1.ParameterGroupings.Select(pair => pair.Item1.Definition.Name)) + "]";
                        }
                        else
                        {
                            Parameter parameter = exportObjectType1.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                            if (parameter != null)
                            {
                                exportObjectType1.ParameterGroupings.Add((parameter, new List<string> { "*" }));
                                parametersGrouping.Value = $"[{parameter.Definition.Name}]";
                            }
                        }
                        parametersGrouping.Style.BackColor = Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Turns grouping off in the model and greys the text, but keeps the listed names and the
        /// ParameterGroupings. A change drops the Sigma file to update, as the Group box does.
        /// </summary>
        private void MenuGroupNone_Click(object sender, EventArgs e)
        {
            // Rows are taken as DataGridViewRow, which is all this loop needs: the Tag and two
            // cells.
            foreach (DataGridViewRow node in GetAllGridRows())
            {
                object tag = node.Tag;

                if (tag is ExportObjectType)
                {
                    DataGridViewCheckBoxCell checkBoxCell = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkBoxCell != null)
                    {
                        checkBoxCell.Value = false;
                        ExportObjectType objectType = tag as ExportObjectType;
                        if (objectType != null)
                        {
                            if (objectType.Grouping != (bool)checkBoxCell.Value)
                            {
                                objectType.Grouping = (bool)checkBoxCell.Value;

                                // Force Sigma configuration file to (re)generate.
                                if (_config.UpdateSigmaFile)
                                {
                                    _config.SigmaFileName = String.Empty;
                                    _config.UpdateSigmaFile = false;
                                }
                            }
                            DataGridViewTextBoxCell parametersGrouping = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                            parametersGrouping.Style.BackColor = SystemColors.Control;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands only the top-level category nodes, which shows their object types.
        /// </summary>
        private void ObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, false /*Categories and Object Types only*/);
        }

        /// <summary>
        /// Expands every level, so materials and adjacent elements become visible too.
        /// </summary>
        private void ObjectTypesMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, true /*Categories, Object Types and Materials*/);
        }

        /// <summary>
        /// Collapses only the top-level categories and leaves the open state of nodes below them as
        /// it was.
        /// </summary>
        private void ObjectTypesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, false /*Categories and Object Types only*/);
        }

        private void ObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, true /*Categories, Object Types and Materials*/);
        }

        /// <summary>
        /// When recursive, children are collapsed before their parent, so re-opening a category
        /// later shows its types closed.
        /// </summary>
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

        /// <summary>
        /// When recursive, each parent is expanded before its children, because a child can only be
        /// shown once its parent is open.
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

        /// <summary>
        /// Checking ticks categories, types and materials and then closes the whole tree.
        /// Unchecking clears those boxes again, so any earlier individual choices are lost.
        /// </summary>
        private void CbExportAll_CheckedChanged(object sender, EventArgs e)
        {
            if (cbExportAll.Checked)
            {
                MenuSelectAllObjectTypesAndMaterials_Click(sender, e);
                Collapse(treeGridView1.Nodes, true /*Categories, Object Types and Materials*/);
            }
            else
            {
                MenuDeselectAllObjectTypesAndMaterials_Click(sender, e);
            }
        }

        private void HideGroupingText_CheckedChanged(object sender, EventArgs e)
        {
            // Written straight into the configuration as soon as the box changes, not on OK.
            _config.HideGroupingText = hideGroupingText.Checked;
        }
    }
}
