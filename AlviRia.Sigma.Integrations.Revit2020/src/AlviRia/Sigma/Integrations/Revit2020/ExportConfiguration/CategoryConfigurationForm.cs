/*
 * Shows an export configuration as a three-level tree of categories, object types and their
 * material and adjacent-element rows, lets the user edit it, and writes the edits back into the
 * same configuration objects. The constructor fills the grid once from the configuration, storing
 * each configuration object in its row's Tag. The grid cells then hold the working state, and no
 * configuration object changes until UpdateConfigurationFromForm copies the cells back into the
 * Tag objects. Checkbox clicks, Tools menu commands, lookup dialogs and the regex filter all act
 * on rows gathered depth-first by GetAllGridRows, and the verify window reads and navigates rows
 * through GetCategoryConfigLines and GotoLine.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Linq;
using AdvancedDataGridView;
using AlviRia.Sigma.Integrations.Revit2020.ElementProperties;

namespace AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration
{
    public partial class CategoryConfigurationForm : Form
    {
        /// <summary>
        /// The configuration being edited. It is passed to the lookup dialogs and the verify
        /// window, and its QuantityFields and ObjectTypeCostReferenceParameter decide what the
        /// lookups offer.
        /// </summary>
        private ExportConfiguration _config = null;
        /// <summary>
        /// Supplies the code/keynote lookup dialogs and the Sigma lookup file name used by the
        /// verify window.
        /// </summary>
        private IExportConfigurationData _exportConfigurationData = null;

        /// <summary>
        /// Created on first use and reused while it is not disposed, so repeated Verify commands
        /// bring up the same window.
        /// </summary>
        private VerifyCategoryConfigurationForm _verifyForm = null;
        /// <summary>
        /// Initialize form. Accepts a already serialized configuration as parameter. The call is reponsible for loading/deserializing
        /// from persistent storage and giving a valid Configuration as parameter. Also needs an ExportConfigurationData object to access
        /// information of Rooms and Areas in the project.
        /// </summary>
        /// <param name="config"></param>
        public CategoryConfigurationForm(ExportConfiguration config, IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();  // From designer, build-in Windows form stuff.

            // Both arguments are checked only after InitializeComponent has run, so a null
            // argument throws after the controls already exist.
            if (config == null)
                throw new ArgumentNullException("config");

            if (exportConfigurationData == null)
                throw new ArgumentNullException("exportConfigurationData");

            _config = config;
            _exportConfigurationData = exportConfigurationData;

            // The grid is filled only here, once. Edits stay in the cells until
            // UpdateConfigurationFromForm copies them back.
            PopulateFormFromConfig(config);
        }

        // Populate gridview with objects from configuration, to be able to select export of certain objects.
        private void PopulateFormFromConfig(ExportConfiguration config)
        {
            if (config == null)
                return;

            // In the constructor the grid is still empty at this point. If this sets the box to
            // checked, the CheckedChanged handler disables the grid, and its select-all finds no
            // rows to change. Rows loaded below keep their stored Export values, and
            // UpdateConfigurationFromForm ORs the box back in later.
            cbExportAll.Checked = config.ExportAllCategories;

            treeGridView1.Rows.Clear();
            // Each category becomes a top-level row, with one child row per object type and
            // grandchild rows for that type's materials and adjacent elements.
            foreach (ExportCategory category in config.Categories.Values)
            {
                string catname = string.Format("Category: {0}", category.Name);

                int i;
                // This is an insertion sort on the display text. Scanning stops at the first
                // top-level row whose text sorts after the new one. For example, with "Category:
                // Doors" and "Category: Walls" already present, "Category: Floors" passes Doors,
                // stops at Walls with i = 1 and is inserted between them. If no row sorts after
                // it, i equals the count and the row is appended.
                for (i = 0; i < treeGridView1.Nodes.Count; i++)
                {
                    if (treeGridView1.Nodes[i].Level != 1)
                        continue;

                    string temp = treeGridView1.Nodes[i].Cells[0].Value.ToString();
                    int res = string.Compare(catname, temp, StringComparison.InvariantCultureIgnoreCase);
                    if (res < 0)
                        break;  // we found where it goes in alphabetical order
                }

                TreeGridNode node = new TreeGridNode();
                // The node is inserted before its cells are filled, so the value assignments below
                // go to cells of a row that is already in the grid.
                treeGridView1.Nodes.Insert(i, node);

                node.Cells[0].Value = catname;
                node.Cells[exportColumn.Index].Value = category.Export;
                node.Cells[itemizeColumn.Index].Value = category.Itemize;
                // Every row's Tag holds its configuration object. Later handlers use the Tag's
                // type to tell categories, object types, materials and adjacent rows apart.
                node.Tag = category;

                node.DefaultCellStyle.BackColor = Color.LightGray;

                foreach (ExportObjectType objecttype in category.ObjectTypes.Values)
                {
                    // The values follow the column order set in the designer: tree text,
                    // description, code, export, quantity field, unit, itemize.
                    TreeGridNode objectTypeRow = node.Nodes.Add(new object[] { 
                        string.Format("Type: {0}", objecttype.Name), 
                        objecttype.Description, 
                        objecttype.Code, 
                        objecttype.Export, 
                        objecttype.ExportQuantityField, 
                        objecttype.ExportUnit, 
                        objecttype.Itemize });

                    objectTypeRow.Tag = objecttype;

                    // A category starts expanded if any of its object types is exported. Expand is
                    // only called while the node is attached to a grid.
                    if (objecttype.Export)
                        if (node.DataGridView != null)
                            node.Expand();

                    foreach (ExportMaterial argMaterial in objecttype.Materials.Values)
                    {
                        // The enum is shown as text. Area and Volume become the words that
                        // UpdateConfigurationFromForm parses back, and any other value is shown as
                        // an empty field.
                        string quantityfield = "";
                        switch (argMaterial.ExportQuantityField)
                        {
                            case ExportMaterialQuantityFields.Area:
                                quantityfield = "Area";
                                break;
                            case ExportMaterialQuantityFields.Volume:
                                quantityfield = "Volume";
                                break;
                            default:
                                quantityfield = "";
                                break;
                        }

                        TreeGridNode m = objectTypeRow.Nodes.Add(new object[] { 
                            string.Format("Material: {0}", argMaterial.Name), 
                            argMaterial.Description, 
                            argMaterial.Code, 
                            argMaterial.Export, 
                            quantityfield,
                            argMaterial.ExportUnit,
                            null });

                        // The itemize checkbox cell is swapped for a text cell holding an empty
                        // string. Material rows therefore show no checkbox, and the checkbox casts
                        // in the itemize handlers yield null for them.
                        m.Cells[itemizeColumn.Index].Value = false;
                        m.Cells[itemizeColumn.Index] = new DataGridViewTextBoxCell();
                        m.Cells[itemizeColumn.Index].Value = "";

                        m.Tag = argMaterial;

                        // An exported material opens its object type row, so exported materials
                        // are visible when the form appears.
                        if (argMaterial.Export)
                            if (objectTypeRow.DataGridView != null)
                                objectTypeRow.Expand();
                    }

                    foreach (ExportAdjacentElement adjacent in objecttype.AdjacentElements.Values)
                    {
                        string quantityfield = "";
                        // Same mapping as for materials, but with Length and Area. Any other value
                        // is shown as an empty field and parsed back as Undefined.
                        switch (adjacent.ExportQuantityField)
                        {
                            case ExportAdjacentElementQuantityFields.Length:
                                quantityfield = "Length";
                                break;
                            case ExportAdjacentElementQuantityFields.Area:
                                quantityfield = "Area";
                                break;
                            default:
                                quantityfield = "";
                                break;
                        }

                        TreeGridNode m = objectTypeRow.Nodes.Add(new object[] { 
                            string.Format("Adjacent: {0}", adjacent.Name), 
                            adjacent.Description, 
                            adjacent.Code, 
                            adjacent.Export, 
                            quantityfield,
                            adjacent.ExportUnit,
                            null });

                        // As with materials, adjacent rows get a blank text cell in the itemize
                        // column instead of a checkbox.
                        m.Cells[itemizeColumn.Index].Value = false;
                        m.Cells[itemizeColumn.Index] = new DataGridViewTextBoxCell();
                        m.Cells[itemizeColumn.Index].Value = "";

                        m.Tag = adjacent;

                        if (adjacent.Export)
                            if (objectTypeRow.DataGridView != null)
                                objectTypeRow.Expand();
                    }
                }
            }
        }

        // Event handler for form display events (key press).
        private void treeGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            // Space on a tree-column cell toggles that row's expansion. With expandOnly false, an
            // expanded row collapses.
            if (e.KeyCode == Keys.Space)
            {
                if (treeGridView1.CurrentCell.ColumnIndex == 0)
                {
                    // Expand/Collapse
                    ExpandCollapseGridNode(treeGridView1.CurrentRow.RowIndex, false);
                }
            }
        }

        // Event handler for form display events (click/select).
        private void treeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Because the grid's EditMode is EditProgrammatically, a click does not flip the
            // checkbox by itself. The handlers below write the negated current value, and null
            // counts as unchecked.
            AdvancedDataGridView.TreeGridNode selectednode = treeGridView1.Rows[e.RowIndex] as AdvancedDataGridView.TreeGridNode;

            if (selectednode != null)
            {
                // Export clicks do not cascade fully. A category also sets its direct object
                // types, unchecking an object type also clears its direct materials, and checking
                // an object type leaves its materials as they are.
                if (e.ColumnIndex == exportColumn.Index)
                {
                    if (selectednode != null)
                    {
                        DataGridViewCheckBoxCell checkbox = selectednode.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                        if (checkbox != null)
                            ToggleNodesExportSelection(selectednode, !(checkbox.Value != null && (bool)checkbox.Value), false);
                    }
                }
                else if (e.ColumnIndex == itemizeColumn.Index)
                {
                    // Itemize clicks cascade. A category sets all its object types, and unchecking
                    // an object type also unchecks its category. Rows whose itemize cell is text
                    // get null here and are ignored.
                    var checkbox = selectednode.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkbox != null)
                        ToggleNodesItemizeSelection(selectednode, !(checkbox.Value != null && (bool)checkbox.Value), true);
                }
            }
        }

        // Display lookup
        private void ShowElementPropertiesLookupForm(int columnIndex, int rowIndex)
        {
            // Only object type and material rows open a lookup. Category and adjacent rows fall
            // through both type tests and nothing happens.
            object tag = treeGridView1.Rows[rowIndex].Tag;

            ExportObjectType objecttype = tag as ExportObjectType;
            if (objecttype != null)
            {
                DataGridViewRow row = treeGridView1.Rows[rowIndex];

                // primary
                string currentKeynote = (row.Cells[primaryCodeColumn.Index].Value == null) ? "" :
                    row.Cells[primaryCodeColumn.Index].Value.ToString();

                // The current code is handed to the lookup together with the configured cost
                // reference parameter. If the provider returns null, no dialog is shown.
                using (LookupFileForm form = _exportConfigurationData.DisplayElementPropertyLookupForm(objecttype, _config.ObjectTypeCostReferenceParameter, currentKeynote))
                {
                    if (form != null)
                    {
                        form.Text = string.Format("{0}: {1}", objecttype.Name, _config.ObjectTypeCostReferenceParameter.ToString());

                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            // On OK the code cell always takes the primary value. The description
                            // cell is overwritten only when the secondary parameter's name ends
                            // with "Description", compared case-insensitively.
                            row.Cells[primaryCodeColumn.Index].Value = form.FormResult.PrimaryParameterValue;

                            if (form.FormResult.SecondaryParameterName.EndsWith("Description", StringComparison.InvariantCultureIgnoreCase))
                                row.Cells[descriptionColumn.Index].Value = form.FormResult.SecondaryParameterValue;
                        }
                    }
                }
            }
            else
            {
                ExportMaterial material = tag as ExportMaterial;
                if (material != null)
                {
                    DataGridViewRow row = treeGridView1.Rows[rowIndex];

                    // primary
                    string currentKeynote = (row.Cells[primaryCodeColumn.Index].Value == null) ? "" :
                        row.Cells[primaryCodeColumn.Index].Value.ToString();

                    // Materials are looked up without the cost reference parameter, and the dialog
                    // is titled with the material name and "Keynote".
                    using (LookupFileForm form = _exportConfigurationData.DisplayElementPropertyLookupForm(material, currentKeynote))
                    {
                        if (form != null)
                        {
                            form.Text = string.Format("{0}: Keynote", material.Name);

                            if (form.ShowDialog() == DialogResult.OK)
                            {
                                row.Cells[primaryCodeColumn.Index].Value = form.FormResult.PrimaryParameterValue;

                                if (form.FormResult.SecondaryParameterName.EndsWith("Description", StringComparison.InvariantCultureIgnoreCase))
                                    row.Cells[descriptionColumn.Index].Value = form.FormResult.SecondaryParameterValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Simple user-interface function to expand/collapse nodes (rows) in data grid control
        /// </summary>
        /// <param name="rowIndex">Row index.</param>
        /// <param name="expandOnly">Expand only me, or also collapse? (This means, if I were to collapse + click, it would only expand, 
        /// except when hitting enter which toggles state.)</param>
        private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly)
        {
            // Start with the root node, and call recursive function to find the correct node by comparing row index of nodes.
            return ExpandCollapseGridNode(this.treeGridView1.Nodes, rowIndex, expandOnly);
        }
        /// <summary>
        /// Searches depth-first for the node whose RowIndex matches. The first match is expanded,
        /// or collapsed if it is already open and expandOnly is false. The method returns true as
        /// soon as a match is handled, and false if no node in the subtree matches.
        /// </summary>
        private bool ExpandCollapseGridNode(TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeGridNode node = nodes[i];

                if (node.RowIndex == rowIndex)
                {
                    // Found the right node
                    if (expandOnly || !node.IsExpanded)
                        node.Expand();
                    else
                        node.Collapse();
                    return true;
                }
                else
                {
                    // Down a level for the child nodes
                    bool success = ExpandCollapseGridNode(node.Nodes, rowIndex, expandOnly);
                    // A miss in one child's subtree moves on to the next sibling instead of
                    // stopping.
                    if (success)
                        return true;
                    // do not break here, as we want to check all siblings of nodes too. We will break from the loop when we run out of elements.
                }
            }

            return false;
        }


        /// <summary>
        /// Updates configuration object from gridview
        /// </summary>
        internal void UpdateConfigurationFromForm(ExportConfiguration _config)
        {
            // The parameter shadows the _config field, so the caller decides which configuration
            // receives the values.
            _config.ExportAllCategories = cbExportAll.Checked;

            // GetAllGridRows includes collapsed and hidden rows, so every configured object is
            // written back even if the filter hides its row.
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                object tag = row.Tag;

                ExportCategory category = tag as ExportCategory;
                if (category != null)
                {
                    // Export All overrides each row. With the box checked, every category, object
                    // type, material and adjacent element is stored as exported whatever its
                    // checkbox shows.
                    category.Export = cbExportAll.Checked || (bool)row.Cells[exportColumn.Index].Value;

                    // Itemize is compared before it is assigned. Only a real change to itemize on
                    // a category or object type clears SigmaFileName and turns UpdateSigmaFile
                    // off, and only if UpdateSigmaFile was set.
                    bool itemize = (bool)row.Cells[itemizeColumn.Index].Value;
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

                ExportObjectType objecttype = tag as ExportObjectType;
                if (objecttype != null)
                {
                    objecttype.Description = row.Cells[descriptionColumn.Index].Value.ToString();
                    // A null code is stored as an empty string. The quantity field is stored as
                    // the cell text, unlike materials and adjacent elements, which map it to an
                    // enum.
                    objecttype.Code = (row.Cells[primaryCodeColumn.Index].Value == null) ? "" : row.Cells[primaryCodeColumn.Index].Value.ToString();
                    objecttype.Export = cbExportAll.Checked || (bool)row.Cells[exportColumn.Index].Value;
                    objecttype.ExportQuantityField = row.Cells[quantityFieldColumn.Index].Value.ToString();
                    // A null unit cell is passed on as null. How it is converted is up to
                    // StringToExportUnit.
                    objecttype.ExportUnit = ExportConfiguration.StringToExportUnit(row.Cells[unitColumn.Index].Value == null ? null : row.Cells[unitColumn.Index].Value.ToString());

                    bool itemize = (bool)row.Cells[itemizeColumn.Index].Value;
                    if (objecttype.Itemize != itemize)
                    {
                        objecttype.Itemize = itemize;

                        if (_config.UpdateSigmaFile)
                        {
                            _config.SigmaFileName = string.Empty;
                            _config.UpdateSigmaFile = false;
                        }
                    }
                }

                ExportMaterial material = tag as ExportMaterial;
                if (material != null)
                {
                    material.Description = row.Cells[descriptionColumn.Index].Value.ToString();
                    material.Code = row.Cells[primaryCodeColumn.Index].Value.ToString();
                    material.Export = cbExportAll.Checked || (bool)row.Cells[exportColumn.Index].Value;

                    // The text is lowercased before the switch, so "Area" and "AREA" both match.
                    // An empty or unknown field becomes Undefined.
                    string temp = row.Cells[quantityFieldColumn.Index].Value.ToString().ToLower();
                    switch (temp)
                    {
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

                    material.ExportUnit = ExportConfiguration.StringToExportUnit(row.Cells[unitColumn.Index].Value == null ? null : row.Cells[unitColumn.Index].Value.ToString());
                }

                ExportAdjacentElement adjacent = tag as ExportAdjacentElement;
                if (adjacent != null)
                {
                    adjacent.Description = row.Cells[descriptionColumn.Index].Value.ToString();
                    adjacent.Code = row.Cells[primaryCodeColumn.Index].Value.ToString();
                    adjacent.Export = cbExportAll.Checked || (bool)row.Cells[exportColumn.Index].Value;

                    // Uses the same lowercase matching as materials, but with the words Length and
                    // Area.
                    string temp = row.Cells[quantityFieldColumn.Index].Value.ToString().ToLower();
                    switch (temp)
                    {
                        case "length":
                            adjacent.ExportQuantityField = ExportAdjacentElementQuantityFields.Length;
                            break;
                        case "area":
                            adjacent.ExportQuantityField = ExportAdjacentElementQuantityFields.Area;
                            break;
                        default:
                            adjacent.ExportQuantityField = ExportAdjacentElementQuantityFields.Undefined;
                            break;
                    }

                    adjacent.ExportUnit = ExportConfiguration.StringToExportUnit(row.Cells[unitColumn.Index].Value == null ? null : row.Cells[unitColumn.Index].Value.ToString());
                }
            }
        }

        private void treeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e)
        {
            // Each column with a text button opens its own picker. Clicks on other columns are
            // ignored.
            if (e.ColumnIndex == primaryCodeColumn.Index)
                ShowElementPropertiesLookupForm(e.ColumnIndex, e.RowIndex);
            else if (e.ColumnIndex == quantityFieldColumn.Index)
                ShowQuantityFieldLookup(e.ColumnIndex, e.RowIndex);
            else if (e.ColumnIndex == unitColumn.Index)
                ShowUnitFieldLookup(e.ColumnIndex, e.RowIndex);
        }

        /// <summary>
        /// Offers the units of the parameter named in the row's quantity field. For example, if the
        /// quantity field is "Area" and a parameter named "area" exists, its AvailableUnits fill
        /// the list. Only the first parameter whose name matches is used, and if none matches the
        /// list is empty.
        /// </summary>
        private void ShowUnitFieldLookup(int columnIndex, int rowIndex)
        {
            DataGridViewRow row = treeGridView1.Rows[rowIndex];
            object tag = row.Tag;

            ExportObjectType objecttype = tag as ExportObjectType;
            if (objecttype != null)
            {
                using (LookupForm lookup = new LookupForm())
                {
                    DataGridViewTextBoxCell cell = row.Cells[unitColumn.Index] as DataGridViewTextBoxCell;

                    this.Cursor = Cursors.WaitCursor;
                    try
                    {
                        // The picker is placed at the cell's lower-left corner, converted from
                        // grid coordinates to screen coordinates, so it opens just below the
                        // clicked cell.
                        Rectangle r = treeGridView1.GetCellDisplayRectangle(unitColumn.Index, rowIndex, false);
                        Point p = new Point(r.Left, r.Bottom);
                        Point p2 = treeGridView1.PointToScreen(p);
                        lookup.Left = p2.X;
                        lookup.Top = p2.Y;

                        string quantityField = row.Cells[quantityFieldColumn.Index].Value.ToString();

                        foreach (ExportParameter param in objecttype.AvailableParameters.Values)
                        {
                            if (string.Compare(param.Name, quantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                foreach (ExportUnits unit in param.AvailableUnits)
                                    lookup.AddText(unit.ToString());

                                break;
                            }
                        }

                        // Set selected text to current value
                        if (cell.Value != null)
                            lookup.SelectedText = cell.Value.ToString();
                    }
                    finally
                    {
                        // The wait cursor is reset in finally, so an exception while filling the
                        // list does not leave it showing.
                        this.Cursor = Cursors.Default;
                    }

                    // The cell changes only on OK. Cancel keeps the old unit.
                    if (lookup.ShowDialog() == DialogResult.OK)
                        cell.Value = lookup.SelectedText;
                }
            }

            // This is a separate test, not an else branch. A row that is neither an object type
            // nor a material, such as an adjacent element, gets no unit picker.
            ExportMaterial material = tag as ExportMaterial;
            if (material != null)
            {
                using (LookupForm lookup = new LookupForm())
                {
                    DataGridViewTextBoxCell cell = row.Cells[unitColumn.Index] as DataGridViewTextBoxCell;

                    this.Cursor = Cursors.WaitCursor;
                    try
                    {
                        Rectangle r = treeGridView1.GetCellDisplayRectangle(unitColumn.Index, rowIndex, false);
                        Point p = new Point(r.Left, r.Bottom);
                        Point p2 = treeGridView1.PointToScreen(p);
                        lookup.Left = p2.X;
                        lookup.Top = p2.Y;

                        string quantityField = row.Cells[quantityFieldColumn.Index].Value.ToString();

                        foreach (ExportParameter param in material.AvailableParameters.Values)
                        {
                            if (string.Compare(param.Name, quantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                foreach (ExportUnits unit in param.AvailableUnits)
                                    lookup.AddText(unit.ToString());

                                break;
                            }
                        }

                        // Set selected text to current value
                        if (cell.Value != null)
                            lookup.SelectedText = cell.Value.ToString();
                    }
                    finally
                    {
                        this.Cursor = Cursors.Default;
                    }

                    if (lookup.ShowDialog() == DialogResult.OK)
                        cell.Value = lookup.SelectedText;
                }
            }
        }

        private void ShowQuantityFieldLookup(int columnIndex, int rowIndex)
        {
            DataGridViewRow row = treeGridView1.Rows[rowIndex];
            object tag = row.Tag;

            ExportObjectType objecttype = tag as ExportObjectType;
            if (objecttype != null)
            {
                using (LookupForm lookup = new LookupForm())
                {
                    DataGridViewTextBoxCell cell = row.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;
                    DataGridViewTextBoxCell unitCell = row.Cells[unitColumn.Index] as DataGridViewTextBoxCell;

                    this.Cursor = Cursors.WaitCursor;
                    try
                    {
                        Rectangle r = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);
                        Point p = new Point(r.Left, r.Bottom);
                        Point p2 = treeGridView1.PointToScreen(p);
                        lookup.Left = p2.X;
                        lookup.Top = p2.Y;

                        // Object types offer only parameters that the configuration's
                        // QuantityFields accepts. Materials, below, offer every available
                        // parameter.
                        foreach (ExportParameter param in objecttype.AvailableParameters.Values)
                            if (_config.QuantityFields.IsValid(param.Name))
                                lookup.AddText(param.Name);

                        // Set selected text to current value
                        if (cell.Value != null)
                            lookup.SelectedText = cell.Value.ToString();
                    }
                    finally
                    {
                        this.Cursor = Cursors.Default;
                    }

                    if (lookup.ShowDialog() == DialogResult.OK)
                    {
                        // Picking a different field, ignoring case, resets the unit to "Default",
                        // because the old unit may not exist for the new field. Picking the same
                        // field keeps the unit.
                        if (string.Compare(cell.Value.ToString(), lookup.SelectedText, StringComparison.InvariantCultureIgnoreCase) != 0)
                            unitCell.Value = "Default";

                        cell.Value = lookup.SelectedText;
                    }
                }
            }
            else
            {
                ExportMaterial material = tag as ExportMaterial;
                if (material != null)
                {
                    using (LookupForm lookup = new LookupForm())
                    {
                        DataGridViewTextBoxCell cell = row.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;

                        this.Cursor = Cursors.WaitCursor;
                        try
                        {
                            Rectangle r = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);
                            Point p = new Point(r.Left, r.Bottom);
                            Point p2 = treeGridView1.PointToScreen(p);
                            lookup.Left = p2.X;
                            lookup.Top = p2.Y;

                            foreach (ExportParameter param in material.AvailableParameters.Values)
                                lookup.AddText(param.Name);

                            // Set selected text to current value
                            if (cell.Value != null)
                                lookup.SelectedText = cell.Value.ToString();
                        }
                        finally
                        {
                            this.Cursor = Cursors.Default;
                        }

                        // Materials take the selection without touching the unit cell.
                        if (lookup.ShowDialog() == DialogResult.OK)
                            cell.Value = lookup.SelectedText;
                    }
                }
                else
                {
                    ExportAdjacentElement adjacent = tag as ExportAdjacentElement;
                    if (adjacent != null)
                    {
                        using (LookupForm lookup = new LookupForm())
                        {
                            DataGridViewTextBoxCell cell = row.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;

                            this.Cursor = Cursors.WaitCursor;
                            try
                            {
                                Rectangle r = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);
                                Point p = new Point(r.Left, r.Bottom);
                                Point p2 = treeGridView1.PointToScreen(p);
                                lookup.Left = p2.X;
                                lookup.Top = p2.Y;

                                // The choices for adjacent elements depend only on Id: 1 offers
                                // Length, 2 offers Area, and any other Id gives an empty list.
                                if (adjacent.Id == 1)
                                    lookup.AddText("Length");
                                if (adjacent.Id == 2)
                                    lookup.AddText("Area");

                                // Set selected text to current value
                                if (cell.Value != null)
                                    lookup.SelectedText = cell.Value.ToString();
                            }
                            finally
                            {
                                this.Cursor = Cursors.Default;
                            }

                            if (lookup.ShowDialog() == DialogResult.OK)
                                cell.Value = lookup.SelectedText;
                        }
                    }
                }
            }
        }

        private void treeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = treeGridView1.Rows[e.RowIndex];

            // Only text-button cells are affected. Their button is shown on object type and
            // material rows and hidden on category and adjacent rows.
            DataGridViewTextButtonCell cell = row.Cells[e.ColumnIndex] as DataGridViewTextButtonCell;
            if (cell != null)
                cell.ShowButton = (row.Tag is ExportObjectType || row.Tag is ExportMaterial);
        }
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The dialog result is set only when verification passes. Otherwise the form stays
            // open with the problem cell selected.
            if (VerifyFormData())
               DialogResult = DialogResult.OK;
        }

        private bool VerifyFormData()
        {
            // Checks rows in depth-first order and stops at the first exported object type or
            // material with an empty quantity field. A null export cell counts as not exported.
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                bool export = ((row.Cells[exportColumn.Index].Value != null) && (bool)row.Cells[exportColumn.Index].Value);
                string quantityfield = (row.Cells[quantityFieldColumn.Index].Value == null) ? "" : (string)row.Cells[quantityFieldColumn.Index].Value;
                if (export && string.IsNullOrEmpty(quantityfield) && IsObjectTypeOrElementAtRow(row))
                {
                    string name = (string)row.Cells[treeColumn.Index].Value;
                    DialogResult result = MessageBox.Show(string.Format("'{0}' is exported, but no quantity field is specified. This will result in that elements of this type not being exported to Sigma.\n\nContinue anyway?", name),
                        "Sigma Revit Integration",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    // Answering Yes accepts the form at once, and rows after this one are not
                    // checked.
                    if (result == DialogResult.Yes)
                        return true;

                    // Answering No selects this row's quantity field cell, so the user lands on
                    // the field that needs a value.
                    treeGridView1.CurrentCell = row.Cells[quantityFieldColumn.Index]; // So exported row is selected when we return to the form
                    return false;
                }
            }

            return true;
        }

        private bool IsObjectTypeOrElementAtRow(DataGridViewRow row)
        {
            object tag = row.Tag;

            // Categories and adjacent elements are excluded, so they are never flagged for a
            // missing quantity field.
            return (tag is ExportObjectType ||
                tag is ExportMaterial);
        }

        private void btnFilter_Click(object sender, EventArgs e)
        {
            // Clicking the button applies the same filter as pressing Return in the text box.
            Search(txtFilter.Text);
        }

        /// <summary>
        /// Expand node, and its parents (but not its children)
        /// </summary>
        /// <param name="node"></param>
        private void ExpandNodeRecursivelyFromTop(TreeGridNode node)
        {
            if (node == null)
                return;

            // Parents are expanded first, down to this node, because a child row only shows once
            // its ancestors are open. The node's own children are not expanded.
            this.ExpandNodeRecursivelyFromTop(node.Parent);
            node.Expand();
        }

        /// <summary>
        /// Unsensitive search code that will show the searched rows, and hide others.
        /// Searches in the first column that contains text field column.
        /// </summary>
        /// <param name="searchfor"></param>
        private void Search(string searchfor)
        {
            // The filter text is a regular expression, not a literal. "(" alone is an invalid
            // pattern and filters nothing, and "." matches any character. Empty text matches every
            // row, so all rows are shown again and nothing is expanded.
            Regex regex;
            try
            {
                regex = new Regex(searchfor, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }
            catch (ArgumentException)
            {
                return;
            }

            // Rows arrive parents first. A parent that does not match is hidden first and shown
            // again when a matching descendant is reached later. For example, with the filter
            // "brick", "Category: Walls" is hidden, then "Material: Brick" under it makes its type
            // and the category visible and expanded.
            List<TreeGridNode> nodes = GetAllGridRows();
            foreach (TreeGridNode node in nodes)
            {
                // Get value of field we are to search in.
                string value = (node.Cells[treeColumn.Index].Value == null) ? "" : (string)node.Cells[treeColumn.Index].Value;
                if (!regex.IsMatch(value))
                {
                    node.Visible = false;
                }
                else
                {
                    // Make sure that all parent rows are visible and expanded (and siblings are still visible).
                    TreeGridNode item = node;
                    while (item != null)
                    {
                        // Each row on the path from the match up to its top-level category is made
                        // visible. The expansions also fire the NodeExpanding handler, which makes
                        // the children of the expanded node visible.
                        item.Visible = true;

                        // Expand, to make search hits visible
                        if (!string.IsNullOrEmpty(searchfor))
                            ExpandNodeRecursivelyFromTop(item);

                        item = item.Parent;
                    }
                }
            }
        }

        private List<TreeGridNode> GetAllGridRows()
        {
            // Collects every row in pre-order: each node comes before its children, and collapsed
            // or hidden rows are included. Search, verification, bulk menu commands and write-back
            // all depend on this list.
            List<TreeGridNode> allrows = new List<TreeGridNode>();
            GetAllGridRowsRecursively(allrows, treeGridView1.Nodes);

            return allrows;
        }

        private void GetAllGridRowsRecursively(List<TreeGridNode> rows, TreeGridNodeCollection nodes)
        {
            foreach (TreeGridNode node in nodes)
            {
                rows.Add(node);

                GetAllGridRowsRecursively(rows, node.Nodes);
            }
        }

        private void treeGridView1_NodeExpanding(object sender, ExpandingEventArgs e)
        {
            foreach (TreeGridNode node in e.Node.Nodes)
            {
                // Expanding a node makes all of its direct children visible, including rows the
                // filter had hidden.
                node.Visible = true;
            }
        }

        private void txtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            // Return applies the filter, and e.Handled stops the key from being processed further.
            if (e.KeyCode == Keys.Return)
            {
                Search(txtFilter.Text);
                e.Handled = true;
            }
        }

        private void menuSelectAllObjectTypes_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode row in GetAllGridRows())
            {
                object tag = row.Tag;

                // Only object type rows are checked. Categories, materials and adjacent elements
                // keep their export state.
                if (tag is ExportObjectType)
                {
                    DataGridViewCheckBoxCell checkbox = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkbox != null)
                    {
                        // Each collapsed category holding a newly checked type is expanded, so the
                        // checked rows can be seen.
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                            row.Parent.Expand();

                        checkbox.Value = true;
                    }
                }
            }
        }
        private void btnTools_Click(object sender, EventArgs e)
        {
            // The menu opens directly below the button, aligned with its left edge.
            contextMenuTools.Show(btnTools, 0, btnTools.Height);
        }
        private void menuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode row in GetAllGridRows())
            {
                object tag = row.Tag;

                // Object types and materials are checked. Categories and adjacent elements are
                // left alone.
                if (tag is ExportObjectType || tag is ExportMaterial)
                {
                    DataGridViewCheckBoxCell checkbox = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkbox != null)
                    {
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                            row.Parent.Expand();

                        checkbox.Value = true;
                    }
                }
            }
        }
        /// <summary>
        /// Acts on the category that contains the current row, which can be the category row itself
        /// or any row beneath it.
        /// </summary>
        private void categoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // find category node
            TreeGridNode selectedNode = FindCategoryNode(treeGridView1.CurrentRow);

            // Without recursion this checks the category and its direct object types only.
            ToggleNodesExportSelection(selectedNode, true, false);
        }

        private void categoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // find category node
            TreeGridNode selectedNode = FindCategoryNode(treeGridView1.CurrentRow);

            // With recursion every object type and material under the category ends up checked.
            // For category C with type T and material M, the call checks C, skips the direct write
            // for T, then recurses so that T checks itself and then M.
            ToggleNodesExportSelection(selectedNode, true, true);
        }

        private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            // The node's own checkbox is always set. The loop then handles only object type and
            // material children, so adjacent rows are never touched.
            DataGridViewCheckBoxCell checkbox = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
            object tag = node.Tag;

            if (checkbox != null)
            {
                checkbox.Value = checkValue;
            }

            foreach (TreeGridNode childnode in node.Nodes)
            {
                tag = childnode.Tag;

                if (tag is ExportObjectType || tag is ExportMaterial)
                {
                    checkbox = childnode.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkbox != null)
                    {
                        if (childnode.Parent != null && childnode.Parent.DataGridView != null && !childnode.Parent.IsExpanded)
                            childnode.Parent.Expand();

                        // NOTE: stop at Object Types, do dont automatically include materials when 'expanding a category'. Better for user experience.
                        if ((!recurse && tag is ExportObjectType) || !checkValue)
                        {
                            checkbox.Value = checkValue;
                        }
                    }

                    // Recursion goes into object type and material children. Each recursive call
                    // sets that child's own checkbox first.
                    if (recurse)
                        ToggleNodesExportSelection(childnode, checkValue, recurse);
                }
            }
        }

        /// <param name="recurse">If true, will recursively cascade the itemize state to related/child objects. If recurse is false,
        /// only affected the node, not parent, nor child.</param>
        private void ToggleNodesItemizeSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            object tag = node.Tag;
            // Material and adjacent rows hold a text cell in this column, so they are skipped
            // before any cast.
            if (tag is ExportAdjacentElement || tag is ExportMaterial)
                return;     // We do not need to do anything for quantity fields for adjacent stuff or materials, as there is no parent check box.

            DataGridViewCheckBoxCell checkbox = node.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
            if (checkbox != null)
            {
                checkbox.Value = checkValue;
            }

            // A call without recursion changes only this node. The parent uncheck below uses this,
            // so it does not fan back out to the category's other types.
            if (!recurse) // that means, should we change any rows one step above and below, such as cascading the check state.
                return;

            if (tag is ExportObjectType)
            {
                // Checking a type leaves its category unchanged. Unchecking it also unchecks the
                // category, so a category is not shown as itemized while one of its types is not.
                if (!checkValue)
                {
                    // Uncheck parent node
                    ToggleNodesItemizeSelection(node.Parent, checkValue, false);
                }
            }
            else
            {
                // A tree node, set all child object types to itemize.
                // NOTE: stop at Object Types, do dont automatically include materials when 'expanding a category'. Better for user experience.
                foreach (TreeGridNode childnode in node.Nodes)
                {
                    tag = childnode.Tag;
                    // Only direct object type children are set. Their material and adjacent rows
                    // have no itemize checkbox.
                    if (tag is ExportObjectType)
                    {
                        checkbox = childnode.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
                        if (checkbox != null)
                        {
                            if (childnode.Parent != null && childnode.Parent.DataGridView != null && !childnode.Parent.IsExpanded)
                                childnode.Parent.Expand();

                            checkbox.Value = checkValue;
                        }
                    }
                }
            }
        }

        private TreeGridNode FindCategoryNode(TreeGridNode node)
        {
            object tag = node.Tag;

            // Walks up through the parents until it reaches a row whose Tag is an ExportCategory.
            // The starting row must be inside a category.
            while (!(tag is ExportCategory))
            {
                node = node.Parent;
                tag = node.Tag;
            }

            return node;
        }

        private void menuDeselectAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                object tag = row.Tag;

                {
                    // Every row's export checkbox is cleared, whatever the row's type, including
                    // categories and adjacent elements.
                    DataGridViewCheckBoxCell checkbox = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkbox != null)
                        checkbox.Value = false;
                }
            }
        }
        private void menuFindElementsWithoutCode_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                object tag = row.Tag;

                if (tag is ExportCategory)
                    continue;

                DataGridViewCheckBoxCell checkbox = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (checkbox == null || checkbox.Value == null || !(bool)checkbox.Value)
                    continue;

                DataGridViewCell codeCell = row.Cells[primaryCodeColumn.Index];
                if (codeCell != null && (codeCell.Value == null || codeCell.Value.ToString().Length == 0))
                    codeCell.Style.BackColor = Color.Red;
            }
        }
        private void verifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A window the user closed is disposed, so it is created again. Otherwise the existing
            // window is reused.
            if (_verifyForm == null || _verifyForm.IsDisposed)
                _verifyForm = new VerifyCategoryConfigurationForm(this, _config);

            // The Sigma lookup file name comes from the first object type of the first category in
            // the configuration's order. If there are no categories or that category has no types,
            // the name is left as it was.
            if (_config.Categories.Count > 0 && _config.Categories.Values.First().ObjectTypes.Count > 0)
            {
                string sigmafile = _exportConfigurationData.GetLookupSigmaFileName(_config.Categories.Values.First().ObjectTypes.Values.First(), _config.ObjectTypeCostReferenceParameter);

                _verifyForm.SigmaLookupFileName = sigmafile;
            }

            // The window is shown modeless and owned by this form. If it is already visible it is
            // brought to the front instead of shown again.
            if (_verifyForm.Visible)
                _verifyForm.Activate();
            else
                _verifyForm.Show(this);
        }
        internal List<CategoryConfigLine> GetCategoryConfigLines()
        {
            List<CategoryConfigLine> lines = new List<CategoryConfigLine>();

            // One line per row in depth-first order. Null cells become "" or false, and each line
            // keeps its node so GotoLine can return to that row.
            foreach (TreeGridNode node in GetAllGridRows())
            {
                CategoryConfigLine line = new CategoryConfigLine();

                line.Node = node;
                line.Name = node.Cells[treeColumn.Index].Value == null ? "" : node.Cells[treeColumn.Index].Value.ToString();
                line.Description = node.Cells[descriptionColumn.Index].Value == null ? "" : node.Cells[descriptionColumn.Index].Value.ToString();
                line.Code = node.Cells[primaryCodeColumn.Index].Value == null ? "" : node.Cells[primaryCodeColumn.Index].Value.ToString();
                line.Export = node.Cells[exportColumn.Index].Value == null ? false : (bool)node.Cells[exportColumn.Index].Value;
                line.QuantityField = node.Cells[quantityFieldColumn.Index].Value == null ? "" : node.Cells[quantityFieldColumn.Index].Value.ToString();
                line.Unit = node.Cells[unitColumn.Index].Value == null ? "" : node.Cells[unitColumn.Index].Value.ToString();
                lines.Add(line);
            }

            return lines;
        }

        internal void GotoLine(CategoryConfigLine line)
        {
            // Expand upper nodes to make sure it is visible
            TreeGridNode parent = line.Node.Parent;
            // Ancestors are expanded from the nearest upward, because a collapsed ancestor keeps
            // the row out of view.
            while (parent != null)
            {
                parent.Expand();
                parent = parent.Parent;
            }

            // Scrolls so the row is at the top of the visible area. The refresh redraws the grid
            // before the selection is set.
            treeGridView1.FirstDisplayedScrollingRowIndex = line.Node.RowIndex;
            treeGridView1.Refresh();

            // Make sure it becomes the current cell
            treeGridView1.CurrentCell = line.Node.Cells[primaryCodeColumn.Index];
            line.Node.Selected = true;
        }

        private void menuItemizeAllObjectTypes_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode node in GetAllGridRows())
            {
                object tag = node.Tag;

                // Checks itemize on every category and object type. Each checkbox is set on its
                // own, without cascading.
                if (tag is ExportCategory ||
                    tag is ExportObjectType)
                {
                    DataGridViewCheckBoxCell checkbox = node.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkbox != null)
                    {
                        checkbox.Value = true;
                    }
                }
            }
        }

        private void menuItemizeObjectTypeCategories_Click(object sender, EventArgs e)
        {
            // find category node
            TreeGridNode selectedNode = FindCategoryNode(treeGridView1.CurrentRow);

            // Checks itemize on the current row's category and all its object types.
            ToggleNodesItemizeSelection(selectedNode, true, true);
        }

        private void menuItemizeNone_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                object tag = row.Tag;

                // Clears itemize on every category and object type, each set on its own, without
                // cascading.
                if (tag is ExportCategory ||
                    tag is ExportObjectType)
                {
                    DataGridViewCheckBoxCell checkbox = row.Cells[itemizeColumn.Index] as DataGridViewCheckBoxCell;
                    if (checkbox != null)
                    {
                        checkbox.Value = false;
                    }
                }
            }
        }

        private void objectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Without recursion only the top-level categories expand, showing their object types.
            // Deeper rows keep their own state.
            Expand(treeGridView1.Nodes, false);
        }

        private void objectTypesMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Recursive expansion opens every level, so materials and adjacent elements show as
            // well.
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
        /// With recursion, children are collapsed before their parent. Without it, only the
        /// top-level nodes collapse, and the deeper nodes keep their own expanded state.
        /// </summary>
        private void Collapse(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                if (recursive && node.HasChildren)
                    Collapse(node.Nodes, recursive);
                node.Collapse();
            }
        }

        private void Expand(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                node.Expand();

                // The parent is expanded before its children, so every level is open when the
                // recursion finishes.
                if (recursive && node.HasChildren)
                    Expand(node.Nodes, recursive);
            }
        }

        private void cbExportAll_CheckedChanged(object sender, EventArgs e)
        {
            // While Export All is on, the grid and the Tools button are disabled, so no row can be
            // edited.
            treeGridView1.Enabled = !cbExportAll.Checked;
            btnTools.Enabled = !cbExportAll.Checked;
            // Checking the box also checks every object type and material and collapses the tree.
            // Unchecking only enables the controls again and leaves those checkboxes checked.
            if (cbExportAll.Checked)
            {
                menuSelectAllObjectTypesAndMaterials_Click(sender, e);
                Collapse(treeGridView1.Nodes, true);
            }
        }
    }
}
