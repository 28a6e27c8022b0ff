/*
 * Shows an export configuration as an editable three-level tree grid and copies the user's edits
 * back into it. Category rows sit at the top, object type rows beneath them, and material and
 * adjacent-element rows beneath each type. The constructor calls PopulateFormFromConfig, which
 * builds the rows and puts each row's model object in its Tag; nearly every handler decides what a
 * row stands for by testing the type of that Tag. Export, code, description, quantity field and
 * unit edits stay in the cells until UpdateConfigurationFromForm is called and writes them into
 * the tagged objects. Some grouping actions and the hide-grouping-text box write to the objects
 * and the configuration straight away, and a grouping change can clear the configuration's Sigma
 * file name. OK closes the dialog only after VerifyFormData passes, and the modeless verify window
 * reads rows through GetCategoryConfigLines and returns to one through GotoLine.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using AlviRia.Sigma.Integrations.Revit2022.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2022.Grouping;
using ExpandableGridView;

namespace AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration
{
    public partial class CategoryConfigurationForm : Form
    {
        /// <summary>
        /// The configuration being edited. Its ObjectTypeCostReferenceParameter, QuantityFields,
        /// Categories and Sigma file settings are read or changed by the lookups, the verify window
        /// and the grouping handlers.
        /// </summary>
        private ExportConfiguration _config = null;
        /// <summary>
        /// Supplies the element property lookup forms and the Sigma lookup file name used by the
        /// verify window.
        /// </summary>
        private IExportConfigurationData _exportConfigurationData = null;

        /// <summary>
        /// One verify window is kept for the life of this form and reused until it is disposed.
        /// </summary>
        private VerifyCategoryConfigurationForm _verifyForm = null;

        /// <summary>
        /// Both arguments are required. InitializeComponent runs before the checks, so the controls
        /// already exist when an ArgumentNullException is thrown.
        /// </summary>
        public CategoryConfigurationForm(ExportConfiguration config, IExportConfigurationData exportConfigurationData)
        {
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
        /// Fills the two check boxes and the grid from the configuration. The check boxes are set
        /// before any rows are added, so the CheckedChanged handler that Export All raises finds an
        /// empty grid and cannot overwrite the exported flags loaded below. Moving these two lines
        /// after the loop would mark every row as exported and collapse the tree whenever the
        /// configuration has ExportAllCategories set.
        /// </summary>
        private void PopulateFormFromConfig(ExportConfiguration config)
        {
            if (config == null)            
                return;

            cbExportAll.Checked = config.ExportAllCategories;
            hideGroupingText.Checked = config.HideGroupingText;

            // Clears the grid so that a second call starts empty instead of adding duplicate rows.
            this.treeGridView1.Rows.Clear();

            // Categories are taken in descending name order and each one is inserted at position
            // 0, because index is declared inside the loop and is 0 on every pass. The result
            // appears in ascending order: with categories B and A, B is inserted first, then A
            // goes in front of it, giving A, B.
            foreach (ExportCategory exportCat in config.Categories.Values.OrderByDescending(cat => cat.Name))
            {
                int index = 0;
                TreeGridNode categoryNode = new TreeGridNode();
                treeGridView1.Nodes.Insert(index, categoryNode);
                index++;

                // Cell 0 belongs to the tree column, the first column added to the grid. The
                // "Category: ", "Type: ", "Material: " and "Adjacent: " prefixes are part of the
                // text that Search matches and that the verify lines show.
                categoryNode.Cells[0].Value = string.Format("Category: {0}", exportCat.Name);
                categoryNode.Cells[exportColumn.Index].Value = exportCat.Export;

                // The column is declared as a text column, so each row that needs a check box gets
                // one by replacing its cell. The category box starts checked only when every type
                // in the category groups, and a category with no types starts checked because All
                // is true on an empty set.
                categoryNode.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell()
                {
                    ValueType = typeof(bool),
                    Value = exportCat.ObjectTypes.All(t => t.Value.Grouping)
                };

                // Every handler relies on this Tag to tell a category, type, material or
                // adjacent-element row apart.
                categoryNode.Tag = exportCat;
                (categoryNode as DataGridViewRow).DefaultCellStyle.BackColor = Color.LightGray;

                // Types are appended with Nodes.Add in ascending name order, so they appear in
                // that order under their category.
                foreach (ExportObjectType exportType in exportCat.ObjectTypes.Values.OrderBy(o => o.Name))
                {
                    bool hasGrouping = exportType.ParameterGroupings.Any();

                    TreeGridNode typeNode = new TreeGridNode();
                    categoryNode.Nodes.Add(typeNode);

                    typeNode.Cells[0].Value = string.Format("Type: {0}", exportType.Name);
                    typeNode.Cells[descriptionColumn.Index].Value = exportType.Description;
                    typeNode.Cells[primaryCodeColumn.Index].Value = exportType.Code;
                    typeNode.Cells[exportColumn.Index].Value = exportType.Export;
                    typeNode.Cells[quantityFieldColumn.Index].Value = exportType.ExportQuantityField;
                    typeNode.Cells[unitColumn.Index].Value = exportType.ExportUnit;

                    // Each type gets a grouping check box, including types without grouping
                    // parameters. UpdateConfigurationFromForm copies its value back only for types
                    // that do have such parameters.
                    typeNode.Cells[groupingActiveColumn.Index] = new DataGridViewCheckBoxCell()
                    {
                        ValueType = typeof(bool),
                        Value = exportType.Grouping
                    };

                    // Only types with grouping parameters get the "..." button and the grouped-by
                    // text. Other types keep a text cell in the button column, and the button-cell
                    // check in treeGridView1_CellContentClick then ignores clicks on it.
                    if (exportType.AvailableGroupingParameters.Any())
                    {
                        typeNode.Cells[groupingBtnColumn.Index].ValueType = typeof(DataGridViewButtonCell);
                        typeNode.Cells[groupingBtnColumn.Index] = new DataGridViewButtonCell() { Value = "..." };

                        // Lists the parameter names of the current groupings, for example "[Type
                        // Name;Level]" for two groupings, or leaves the cell empty when there are
                        // none. When grouping is off, the text stays but the cell is shown in the
                        // control colour.
                        typeNode.Cells[groupedByColumn.Index].Value = hasGrouping ? "[" + string.Join(";", exportType.ParameterGroupings.Select(pair => pair.param.Definition.Name)) + "]" : "";
                        if (!exportType.Grouping)
                        {
                            typeNode.Cells[groupedByColumn.Index].Style.BackColor = SystemColors.Control;
                        }   
                    }

                    typeNode.Tag = exportType;

                    // A category is opened when any of its types is exported. Expand is only
                    // called once the node is attached to a grid view.
                    if (exportType.Export)
                        if (categoryNode.DataGridView != null)
                            categoryNode.Expand();

                    // Materials are appended in descending name order, so they appear in that
                    // order, unlike categories and types.
                    foreach (ExportMaterial material in exportType.Materials.Values.OrderByDescending(o => o.Name))
                    {
                        TreeGridNode materialNode = new TreeGridNode();
                        typeNode.Nodes.Add(materialNode);

                        materialNode.Cells[0].Value = string.Format("Material: {0}", material.Name);
                        materialNode.Cells[descriptionColumn.Index].Value = material.Description;
                        materialNode.Cells[primaryCodeColumn.Index].Value = material.Code;
                        materialNode.Cells[exportColumn.Index].Value = material.Export;
                        // The material's quantity field is stored as its name.
                        // UpdateConfigurationFromForm lower-cases that text and maps it back, so
                        // "Area" or "Volume" survive a round trip and any other text becomes
                        // Undefined.
                        materialNode.Cells[quantityFieldColumn.Index].Value = material.ExportQuantityField.ToString();
                        materialNode.Cells[unitColumn.Index].Value = material.ExportUnit;
                        materialNode.Tag = material;

                        if (material.Export)
                        {
                            if (typeNode.DataGridView != null)
                            {
                                typeNode.Expand();
                            }
                        }
                    }

                    // Adjacent elements are added after all of the type's materials, also in
                    // descending name order. The variable name is shared with the material loop,
                    // but these rows are tagged with ExportAdjacentElement.
                    foreach (ExportAdjacentElement adjacentElement in exportType.AdjacentElements.Values.OrderByDescending(o => o.Name))
                    {
                        TreeGridNode materialNode = new TreeGridNode();
                        typeNode.Nodes.Add(materialNode);

                        materialNode.Cells[0].Value = string.Format("Adjacent: {0}", adjacentElement.Name);
                        materialNode.Cells[descriptionColumn.Index].Value = adjacentElement.Description;
                        materialNode.Cells[primaryCodeColumn.Index].Value = adjacentElement.Code;
                        materialNode.Cells[exportColumn.Index].Value = adjacentElement.Export;
                        materialNode.Cells[quantityFieldColumn.Index].Value = adjacentElement.ExportQuantityField.ToString();
                        materialNode.Cells[unitColumn.Index].Value = adjacentElement.ExportUnit;
                        materialNode.Tag = adjacentElement;


                        if (adjacentElement.Export)
                            if (typeNode.DataGridView != null)
                                typeNode.Expand();
                    }
                }
            }
        }

        /// <summary>
        /// Space on the tree column opens a closed node and closes an open one. expandOnly is false
        /// here, so the call toggles rather than only expanding.
        /// </summary>
        private void treeGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && treeGridView1.CurrentCell.ColumnIndex == 0)
                ExpandCollapseGridNode(treeGridView1.CurrentRow.RowIndex, false);            
        }

        /// <summary>
        /// Handles clicks on the check box and button cells. The grid is in EditProgrammatically
        /// mode, so a click does not change a check box by itself. Each branch below reads the
        /// value the cell still holds and writes its opposite.
        /// </summary>
        private void treeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            TreeGridNode selectedRow = treeGridView1.Rows[e.RowIndex] as TreeGridNode;
            if (selectedRow != null)
            {
                // Export checkbox is checked
                if (e.ColumnIndex == exportColumn.Index && selectedRow != null)
                {
                    DataGridViewCheckBoxCell cell = selectedRow.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (cell != null)
                    {
                        // A null value counts as unchecked, so the first click on an empty cell
                        // checks it.
                        bool newValue = cell.Value == null || ((bool)cell.Value) == false;
                                      
                        // A category click also reaches its types and their materials through
                        // recursion. A type or material click changes only its own box.
                        if (selectedRow.Tag is ExportCategory)
                        {
                            ToggleNodesExportSelection(selectedRow, newValue, true);
                        }
                        else
                        {
                            ToggleNodesExportSelection(selectedRow, newValue, false);
                        }                                                                                                
                    }
                } 
                else if (e.ColumnIndex == groupingActiveColumn.Index)
                {
                    DataGridViewCheckBoxCell useGrpingCell = (selectedRow.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell);
                    if (useGrpingCell == null)
                        return;

                    ToggleNodesGroupSelection(selectedRow, (useGrpingCell.Value == null) || ((bool)useGrpingCell.Value == false), true);
                }
                else if(e.ColumnIndex == groupingBtnColumn.Index)
                {
                    DataGridViewButtonCell groupingButtonCell = selectedRow.Cells[groupingBtnColumn.Index] as DataGridViewButtonCell;
                    if (groupingButtonCell != null)
                    {
                        ExportObjectType exportObjType = selectedRow.Tag as ExportObjectType;

                        if (exportObjType != null)
                        {
                            using(var groupingSettings = new GroupingConfiguration(exportObjType))
                            {
                                if(groupingSettings.ShowDialog() == true)
                                {
                                    DataGridViewCheckBoxCell useGrpingCell = (selectedRow.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell);
                                    // The check box and the grouped-by text are copied from the
                                    // object's Grouping and ParameterGroupings as the dialog left
                                    // them.
                                    useGrpingCell.Value = exportObjType.Grouping;

                                    DataGridViewTextBoxCell groupingTextCell = selectedRow.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                                    groupingTextCell.Value = "[" + string.Join(";", exportObjType.ParameterGroupings.Select(pair => pair.param.Definition.Name)) + "]";
                                    groupingTextCell.Style.BackColor = Color.White;
                                }
                                // Close runs inside the using block, before the dialog is
                                // disposed.
                                groupingSettings.Close();
                            }
                        }
                    }
                }                
            }          
        }

        /// <summary>
        /// Opens the code lookup for a type or material row, with the row's current code
        /// preselected; a null code is passed as "". Types look up the configuration's cost
        /// reference parameter, and materials use the material overload. A null form from the
        /// provider does nothing, and adjacent-element rows match neither branch.
        /// </summary>
        private void ShowElementPropertiesLookupForm(int columnIndex, int rowIndex)
        {
            object data = treeGridView1.Rows[rowIndex].Tag;

            ExportObjectType exportObjType = data as ExportObjectType;
            if (exportObjType != null)
            {
                TreeGridNode selectedRow = treeGridView1.Rows[rowIndex] as TreeGridNode;
                var selectParameterValue = (selectedRow.Cells[primaryCodeColumn.Index].Value == null) ? "" : selectedRow.Cells[primaryCodeColumn.Index].Value.ToString();
                using (var frm = _exportConfigurationData.DisplayElementPropertyLookupForm(exportObjType, _config.ObjectTypeCostReferenceParameter, selectParameterValue))
                {
                    if(frm != null)
                    {
                        // The title pairs the type name with the parameter, in the form "Name:
                        // Parameter".
                        frm.Text = string.Format("{0}: {1}", exportObjType.Name, _config.ObjectTypeCostReferenceParameter.ToString());
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            // On OK the code cell takes the primary value. The description cell
                            // changes only when the secondary parameter name ends in "Description"
                            // in any letter case, such as "Type Description".
                            selectedRow.Cells[primaryCodeColumn.Index].Value = frm.FormResult.PrimaryParameterValue;

                            if (frm.FormResult.SecondaryParameterName.EndsWith("Description", StringComparison.InvariantCultureIgnoreCase))
                                selectedRow.Cells[descriptionColumn.Index].Value = frm.FormResult.SecondaryParameterValue;
                        }
                    }
                }
            }
            else
            {
                ExportMaterial exportMat = data as ExportMaterial;
                if (exportMat != null)
                {
                    TreeGridNode selectedRow = treeGridView1.Rows[rowIndex] as TreeGridNode;                  
                    var selectParameterValue = (selectedRow.Cells[primaryCodeColumn.Index].Value == null) ? "" : selectedRow.Cells[primaryCodeColumn.Index].Value.ToString();
                    
                    using (var frm = _exportConfigurationData.DisplayElementPropertyLookupForm(exportMat, selectParameterValue))
                    {
                        if(frm != null)
                        {
                            frm.Text = string.Format("{0}: Keynote", exportMat.Name);
                            if (frm.ShowDialog() == DialogResult.OK)
                            {
                                selectedRow.Cells[primaryCodeColumn.Index].Value = frm.FormResult.PrimaryParameterValue;

                                if (frm.FormResult.SecondaryParameterName.EndsWith("Description", StringComparison.InvariantCultureIgnoreCase))
                                    selectedRow.Cells[descriptionColumn.Index].Value = frm.FormResult.SecondaryParameterValue;
                            }
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Searches the whole tree, starting from the top-level nodes, for the node shown at the
        /// given grid row.
        /// </summary>
        private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly)
        {
            return ExpandCollapseGridNode(treeGridView1.Nodes, rowIndex, expandOnly);
        }

        /// <summary>
        /// Depth-first search that matches nodes by RowIndex. The first match is expanded, or
        /// toggled when expandOnly is false, and true is returned at once so the search stops. For
        /// a row inside the second category, the first category's whole subtree is searched first.
        /// The method returns false when no node in the collection has that index.
        /// </summary>
        private bool ExpandCollapseGridNode(ExpandableGridView.TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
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

                bool retVal = ExpandCollapseGridNode(node.Nodes, rowIndex, expandOnly);
                if (retVal)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the cell values back into the tagged model objects, going through the rows in
        /// tree order. The parameter hides the field of the same name, so every write goes to the
        /// configuration that is passed in. Any exported flag is forced to true while Export All is
        /// checked.
        /// </summary>
        internal void UpdateConfigurationFromForm(ExportConfiguration _config)
        {
            _config.ExportAllCategories = cbExportAll.Checked;

            foreach (DataGridViewRow gridRow in GetAllGridRows())
            {
                object data = gridRow.Tag;

                ExportCategory exportCat = data as ExportCategory;
                if (exportCat != null)
                {
                    exportCat.Export = cbExportAll.Checked || (bool)gridRow.Cells[exportColumn.Index].Value;
                }

                ExportObjectType exportObjType = data as ExportObjectType;
                if (exportObjType != null)
                {
                    // Reads description and quantity field with ToString and no null test, so
                    // these cells are expected to hold a value. Code and unit accept null: an
                    // empty code becomes "", and a null unit text is passed on to
                    // StringToExportUnit.
                    exportObjType.Description = gridRow.Cells[descriptionColumn.Index].Value.ToString();
                    exportObjType.Code = (gridRow.Cells[primaryCodeColumn.Index].Value == null) ? "" : gridRow.Cells[primaryCodeColumn.Index].Value.ToString();
                    exportObjType.Export = cbExportAll.Checked || (bool)gridRow.Cells[exportColumn.Index].Value;                    
                    exportObjType.ExportQuantityField = gridRow.Cells[quantityFieldColumn.Index].Value.ToString();                                        
                    exportObjType.ExportUnit = ExportConfiguration.StringToExportUnit((gridRow.Cells[unitColumn.Index].Value == null) ? null : gridRow.Cells[unitColumn.Index].Value.ToString());

                    // Grouping is copied only for types with grouping parameters. Handlers that
                    // set only the check box, such as menuGroupAllOnObjectTypeName_Click and the
                    // category-level grouping toggle, reach ExportObjectType.Grouping here,
                    // because here the cell and the object differ.
                    if(exportObjType.AvailableGroupingParameters.Any())
                    {
                        var showGropingHint = (bool)gridRow.Cells[groupingActiveColumn.Index].Value;
                        if (exportObjType.Grouping != showGropingHint)
                        {
                            exportObjType.Grouping = showGropingHint;

                            //If adding grouping or removing grouping, remove the sigma file parameters in the config so that they're regenerated in the future
                            if(_config.UpdateSigmaFile)
                            {
                                _config.SigmaFileName = string.Empty;
                                _config.UpdateSigmaFile = false;
                            }
                        }
                    }
                }

                ExportMaterial exportMat = data as ExportMaterial;
                if (exportMat != null)
                {
                    exportMat.Description = gridRow.Cells[descriptionColumn.Index].Value.ToString();
                    exportMat.Code = gridRow.Cells[primaryCodeColumn.Index].Value.ToString();
                    exportMat.Export = cbExportAll.Checked || (bool)gridRow.Cells[exportColumn.Index].Value;

                    // Maps the quantity field text, compared in lower case: "area" becomes Area,
                    // "volume" becomes Volume, and anything else becomes Undefined.
                    switch (gridRow.Cells[quantityFieldColumn.Index].Value.ToString().ToLower())
                    {
                        case "area":
                            exportMat.ExportQuantityField = ExportMaterialQuantityFields.Area;
                            break;
                        case "volume":
                            exportMat.ExportQuantityField = ExportMaterialQuantityFields.Volume;
                            break;
                        default:
                            exportMat.ExportQuantityField = ExportMaterialQuantityFields.Undefined;
                            break;
                    }

                    exportMat.ExportUnit = ExportConfiguration.StringToExportUnit((gridRow.Cells[unitColumn.Index].Value == null) ? null : gridRow.Cells[unitColumn.Index].Value.ToString());                    
                }

                ExportAdjacentElement exportAdjElem = data as ExportAdjacentElement;
                if (exportAdjElem != null)
                {
                    exportAdjElem.Description = gridRow.Cells[descriptionColumn.Index].Value.ToString();
                    exportAdjElem.Code = gridRow.Cells[primaryCodeColumn.Index].Value.ToString();
                    exportAdjElem.Export = cbExportAll.Checked || (bool)gridRow.Cells[exportColumn.Index].Value;

                    // Adjacent elements accept "length" and "area"; any other text becomes
                    // Undefined.
                    switch (gridRow.Cells[quantityFieldColumn.Index].Value.ToString().ToLower())
                    {
                        case "length":
                            exportAdjElem.ExportQuantityField = ExportAdjacentElementQuantityFields.Length;
                            break;
                        case "area":
                            exportAdjElem.ExportQuantityField = ExportAdjacentElementQuantityFields.Area;
                            break;
                        default:
                            exportAdjElem.ExportQuantityField = ExportAdjacentElementQuantityFields.Undefined;
                            break;
                    }

                    exportAdjElem.ExportUnit = ExportConfiguration.StringToExportUnit((gridRow.Cells[unitColumn.Index].Value == null) ? null : gridRow.Cells[unitColumn.Index].Value.ToString());
                }                
            }
        }        

        /// <summary>
        /// Sends a click on a text-button cell to the matching lookup according to its column.
        /// Clicks in other columns are ignored.
        /// </summary>
        private void treeGridView1_TextButtonClicked(object sender, TextButtonClickedEventArgs e)
        {
            if (e.ColumnIndex == primaryCodeColumn.Index)
                ShowElementPropertiesLookupForm(e.ColumnIndex, e.RowIndex);
            else if (e.ColumnIndex == quantityFieldColumn.Index)
                ShowQuantityFieldLookup(e.ColumnIndex, e.RowIndex);
            else if (e.ColumnIndex == unitColumn.Index)
                ShowUnitFieldLookup(e.ColumnIndex, e.RowIndex);
        }

        /// <summary>
        /// Offers the units of the parameter named in the row's quantity field cell, for type and
        /// material rows. The popup is placed under the unit cell by turning the cell's bottom-left
        /// corner into screen coordinates. The wait cursor is reset in finally even when building
        /// the list throws. If no parameter name matches the quantity field, the list is empty.
        /// </summary>
        private void ShowUnitFieldLookup(int columnIndex, int rowIndex)
        {
            DataGridViewRow row = treeGridView1.Rows[rowIndex];

            object data = row.Tag;

            ExportObjectType exportObjType = data as ExportObjectType;
            if (exportObjType != null)
            {
                using (LookupForm frm = new LookupForm())
                {
                    DataGridViewTextBoxCell txtBoxCell = row.Cells[unitColumn.Index] as DataGridViewTextBoxCell;
                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        Rectangle rect = treeGridView1.GetCellDisplayRectangle(unitColumn.Index, rowIndex, false);
                        Point point = new Point(rect.Left, rect.Bottom);
                        Point pointScreen = treeGridView1.PointToScreen(point);
                        frm.Left = pointScreen.X;
                        frm.Top = pointScreen.Y;

                        // The quantity field cell must hold a value here. Names are compared
                        // without regard to case, so "area" finds a parameter called "Area", and
                        // only the first match supplies units.
                        string quantityField = row.Cells[quantityFieldColumn.Index].Value.ToString();
                        foreach (ExportParameter p in exportObjType.AvailableParameters.Values)
                        {
                            if (string.Compare(p.Name, quantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                foreach (ExportUnits unit in p.AvailableUnits)
                                    frm.AddText(unit.ToString());

                                break;
                            }
                        }

                        if (txtBoxCell.Value != null)
                            frm.SelectedText = txtBoxCell.Value.ToString();
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }

                    // On OK the chosen text replaces the unit cell. The unit is not checked
                    // against the list.
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        if (txtBoxCell != null)
                            txtBoxCell.Value = frm.SelectedText;
                    }
                }
            }

            ExportMaterial exportMat = data as ExportMaterial;
            if (exportMat != null)
            {
                using (LookupForm frm = new LookupForm())
                {
                    DataGridViewTextBoxCell txtBoxCell = row.Cells[unitColumn.Index] as DataGridViewTextBoxCell;
                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        Rectangle rect = treeGridView1.GetCellDisplayRectangle(unitColumn.Index, rowIndex, false);
                        Point point = new Point(rect.Left, rect.Bottom);
                        Point pointScreen = treeGridView1.PointToScreen(point);
                        frm.Left = pointScreen.X;
                        frm.Top = pointScreen.Y;

                        string quantityField = row.Cells[quantityFieldColumn.Index].Value.ToString();
                        foreach (ExportParameter p in exportMat.AvailableParameters.Values)
                        {
                            if (string.Compare(p.Name, quantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                foreach (ExportUnits unit in p.AvailableUnits)
                                    frm.AddText(unit.ToString());

                                break;
                            }
                        }

                        if (txtBoxCell.Value != null)
                            frm.SelectedText = txtBoxCell.Value.ToString();
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }

                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        if (txtBoxCell != null)
                            txtBoxCell.Value = frm.SelectedText;
                    }
                }
            }
        }

        /// <summary>
        /// Offers the quantity fields that fit the row's kind and writes the choice into the
        /// quantity field cell on OK. Types list only the parameters that the configuration's
        /// QuantityFields accepts, materials list all their parameters, and adjacent elements get a
        /// fixed choice chosen by their Id.
        /// </summary>
        private void ShowQuantityFieldLookup(int columnIndex, int rowIndex)
        {
            DataGridViewRow row = treeGridView1.Rows[rowIndex];

            object data = row.Tag;

            ExportObjectType exportObjType = data as ExportObjectType;
            if (exportObjType != null)
            {
                using (LookupForm frm = new LookupForm())
                {
                    DataGridViewTextBoxCell fieldCell = row.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;
                    DataGridViewTextBoxCell unitCell = row.Cells[unitColumn.Index] as DataGridViewTextBoxCell;

                    QuantityFieldAndUnitCollection dataSource = null;

                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        Rectangle rect = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);
                        Point point = new Point(rect.Left, rect.Bottom);
                        Point pointScreen = treeGridView1.PointToScreen(point);
                        frm.Left = pointScreen.X;
                        frm.Top = pointScreen.Y;

                        // Use the valid list of parameters for the exportObjType
                        foreach (var param in exportObjType.AvailableParameters.Values)
                            if (_config.QuantityFields.IsValid(param.Name))
                                frm.AddText(param.Name);
                        
                        if (fieldCell.Value != null)
                            frm.SelectedText = fieldCell.Value.ToString();
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }

                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        // The unit resets to "Default" only when the field really changes,
                        // compared without regard to case. Going from "Area" to "area" keeps the
                        // unit, while going from "Area" to "Volume" sets it to "Default". The
                        // current field cell must be non-null for this comparison.
                        if (string.Compare(fieldCell.Value.ToString(), frm.SelectedText, StringComparison.InvariantCultureIgnoreCase) != 0)
                            unitCell.Value = "Default";

                        fieldCell.Value = frm.SelectedText;

                        string unitFromCell = unitCell.Value as string;
                        if (string.IsNullOrEmpty(unitFromCell) && dataSource != null)
                        {
                            QuantityFieldAndUnit qtyunit = dataSource[frm.SelectedText];
                            if (qtyunit != null)
                                unitCell.Value = qtyunit.DefaultUnit;
                        }
                    }
                }                
            }
            else
            {
                ExportMaterial exportMat = data as ExportMaterial;
                if (exportMat != null)
                {
                    using (LookupForm frm = new LookupForm())
                    {
                        DataGridViewTextBoxCell txtBoxCell = row.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;
                        Cursor = Cursors.WaitCursor;
                        try
                        {
                            Rectangle rect = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);
                            Point point = new Point(rect.Left, rect.Bottom);
                            Point pointScreen = treeGridView1.PointToScreen(point);
                            frm.Left = pointScreen.X;
                            frm.Top = pointScreen.Y;

                            // Materials get every available parameter name, with no QuantityFields
                            // filter.
                            foreach (var param in exportMat.AvailableParameters.Values)
                                frm.AddText(param.Name);

                            if (txtBoxCell.Value != null)
                                frm.SelectedText = txtBoxCell.Value.ToString();
                        }
                        finally
                        {
                            Cursor = Cursors.Default;
                        }

                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            if (txtBoxCell != null)
                                txtBoxCell.Value = frm.SelectedText;
                        }
                    }
                }
                else
                {
                    ExportAdjacentElement exportAdjElem = data as ExportAdjacentElement;
                    if (exportAdjElem != null)
                    {
                        using (LookupForm frm = new LookupForm())
                        {
                            DataGridViewTextBoxCell txtBoxCell = row.Cells[quantityFieldColumn.Index] as DataGridViewTextBoxCell;
                            Cursor = Cursors.WaitCursor;
                            try
                            {
                                Rectangle rect = treeGridView1.GetCellDisplayRectangle(quantityFieldColumn.Index, rowIndex, false);
                                Point point = new Point(rect.Left, rect.Bottom);
                                Point pointScreen = treeGridView1.PointToScreen(point);
                                frm.Left = pointScreen.X;
                                frm.Top = pointScreen.Y;

                                // Id 1 offers only "Length", Id 2 only "Area", and any other Id
                                // leaves the list empty. These are the same names
                                // UpdateConfigurationFromForm maps back for adjacent elements.
                                if (exportAdjElem.Id == 1)
                                    frm.AddText("Length");
                                if (exportAdjElem.Id == 2)
                                    frm.AddText("Area");

                                if (txtBoxCell.Value != null)
                                    frm.SelectedText = txtBoxCell.Value.ToString();
                            }
                            finally
                            {
                                Cursor = Cursors.Default;
                            }

                            if (frm.ShowDialog() == DialogResult.OK)
                            {
                                if (txtBoxCell != null)
                                    txtBoxCell.Value = frm.SelectedText;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each time a cell is entered, its lookup button is shown only on type and material rows.
        /// Category and adjacent-element rows therefore show no button in the code, quantity field
        /// or unit columns.
        /// </summary>
        private void treeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            var row = treeGridView1.Rows[e.RowIndex];
            var fieldCell = row.Cells[e.ColumnIndex] as DataGridViewTextButtonCell;
            if (fieldCell != null)
                fieldCell.ShowButton = (row.Tag is ExportObjectType || row.Tag is ExportMaterial);
        }

        /// <summary>
        /// btnOK has no DialogResult of its own, so the dialog closes only when verification sets
        /// one here. Otherwise it stays open with the current cell moved.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (VerifyFormData())
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Looks for the first exported type or material row whose quantity field is empty, in tree
        /// order. Answering Yes accepts the whole form at once without checking later rows.
        /// Answering No moves the current cell to that row's quantity field and keeps the dialog
        /// open. Category and adjacent rows are never flagged.
        /// </summary>
        private bool VerifyFormData()
        {
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                bool export = (row.Cells[exportColumn.Index].Value != null) && ((bool)row.Cells[exportColumn.Index].Value) == true;
                string quantityField = (row.Cells[quantityFieldColumn.Index].Value == null) ? "" : (string)row.Cells[quantityFieldColumn.Index].Value;

                if (export && (string.IsNullOrEmpty(quantityField) && IsObjectTypeOrElementAtRow(row)))
                {
                    // The message names the row by its tree text, for example "Type: Basic Wall",
                    // although the variable says category.
                    string categoryName = (string)row.Cells[treeColumn.Index].Value;
                    DialogResult result = MessageBox.Show(string.Format("'{0}' is exported, but there is no quantity field specified. Elements of this type will therefore not be exported to Sigma.\n\nContinue anyway?", categoryName), "Sigma Revit Integration", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                        return true;

                    treeGridView1.CurrentCell = row.Cells[quantityFieldColumn.Index];
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only types and materials count. Adjacent elements are left out of the quantity field
        /// check.
        /// </summary>
        private bool IsObjectTypeOrElementAtRow(DataGridViewRow row)
        {
            object data = row.Tag;
            return data is ExportObjectType || data is ExportMaterial;
        }

        private void btnFilter_Click(object sender, EventArgs e)
        {
            Search(txtFilter.Text);
        }

        /// <summary>
        /// Expands a node's ancestors from the root down before the node itself, by recursing on
        /// Parent before calling Expand. The recursion ends when Parent is null.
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
            // The filter text is a case-insensitive regular expression, not a literal. A pattern
            // that is not a valid expression leaves the rows as they are. An empty pattern
            // matches every row, which shows everything and expands nothing.
            Regex re;
            try
            {
                re = new Regex(searchFor, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }
            catch (ArgumentException)
            {
                return;
            }

            // Walks every node in tree order. A row that does not match is hidden. A match makes
            // the row and each ancestor visible again and expands them, so a category hidden
            // earlier reappears when one of its types matches later. Children come after their
            // parent in the list, so their own visibility is still decided after the parent's.
            List<TreeGridNode> rows = GetAllGridRows();
            foreach (TreeGridNode row in rows)
            {
                // The text tested includes the row prefix. With pattern "wall", "Category: Walls"
                // and "Type: Basic Wall" are kept, "Material: Concrete" below them is hidden, and
                // "^type" matches every type row.
                string categoryName = (row.Cells[treeColumn.Index].Value == null) ? "" : (string)row.Cells[treeColumn.Index].Value;

                if (!re.IsMatch(categoryName))
                {
                    row.Visible = false;
                }
                else
                {
                    TreeGridNode curRow = row;
                    while (curRow != null)
                    {
                        curRow.Visible = true;

                        if (!string.IsNullOrEmpty(searchFor))
                            ExpandNodeRecursivelyFromTop(curRow);

                        curRow = curRow.Parent;
                    }
                }
            }
        }

        /// <summary>
        /// Lists all nodes depth-first, each parent before its children: a category, then each type
        /// followed by its materials and adjacent elements. The method walks the node collections
        /// rather than the grid's Rows, so it also returns nodes under closed parents.
        /// </summary>
        private List<TreeGridNode> GetAllGridRows()
        {
            var rows = new List<TreeGridNode>();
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
        /// When a node opens, all its direct children are made visible, so rows a filter hid under
        /// that node come back.
        /// </summary>
        private void treeGridView1_NodeExpanding(object sender, ExpandingEventArgs e)
        {
            foreach (TreeGridNode node in e.Node.Nodes)
            {
                node.Visible = true;
            }
        }

        /// <summary>
        /// Return in the filter box runs the same search as the filter button. Handled is set so
        /// the key goes no further.
        /// </summary>
        private void txtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                Search(txtFilter.Text);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the tools menu just below the button, aligned with its left edge.
        /// </summary>
        private void btnTools_Click(object sender, EventArgs e)
        {
            contextMenuTools.Show(btnTools, 0, btnTools.Height);
        }

        /// <summary>
        /// Checks the export box of every type row and opens a closed category so the change can be
        /// seen. Category, material and adjacent boxes are left alone.
        /// </summary>
        private void menuSelectAllObjectTypes_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode node in GetAllGridRows())
            {
                object data = node.Tag;
                if (data is ExportObjectType)
                {
                    DataGridViewCheckBoxCell exportCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (exportCell != null)
                    {
                        if (node.Parent != null && node.Parent.DataGridView != null && !node.Parent.IsExpanded)
                            node.Parent.Expand();

                        exportCell.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Checks categories, types and materials, but not adjacent elements. Parents of types and
        /// materials are opened, while a category row does not open its own parent.
        /// </summary>
        private void menuSelectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode node in GetAllGridRows())
            {
                object data = node.Tag;
                if (data is ExportObjectType || data is ExportMaterial || data is ExportCategory)
                {
                    DataGridViewCheckBoxCell exportCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (exportCell != null)
                    {
                        if (node.Parent != null && node.Parent.DataGridView != null && !node.Parent.IsExpanded && !(data is ExportCategory))
                            node.Parent.Expand();

                        exportCell.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the category that contains the current row and each of its types, without
        /// recursion, so materials keep their boxes. A current row must exist, and it must sit
        /// under a category.
        /// </summary>
        private void categoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeGridNode parentNode = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(parentNode, true, false);
            foreach (TreeGridNode childNode in parentNode.Nodes)
            {
                if (childNode.Tag is ExportObjectType)
                {
                    if (parentNode.DataGridView != null && !parentNode.IsExpanded)
                        parentNode.Expand();

                    ToggleNodesExportSelection(childNode, true, false);
                }
            }
        }

        /// <summary>
        /// Checks the category, its types and their materials through the recursive toggle.
        /// Adjacent elements are left unchecked, because the recursion skips them.
        /// </summary>
        private void categoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeGridNode parentNode = FindCategoryNode(treeGridView1.CurrentRow);
            ToggleNodesExportSelection(parentNode, true, true);
        }

        /// <summary>
        /// Clears the export box on every row of every kind, including adjacent elements.
        /// </summary>
        private void menuDeselectAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                object data = row.Tag;
                DataGridViewCheckBoxCell exportCell = row.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                if (exportCell != null)
                    exportCell.Value = false;
            }
        }

        /// <summary>
        /// Clears the export box on categories, types and materials, leaving adjacent elements as
        /// they are. It is run by unchecking Export All.
        /// </summary>
        private void menuDeselectAllObjectTypesAndMaterials_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode node in GetAllGridRows())
            {
                object data = node.Tag;
                if (data is ExportObjectType || data is ExportMaterial || data is ExportCategory)
                {
                    DataGridViewCheckBoxCell exportCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                    if (exportCell != null)
                    {
                        exportCell.Value = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets a node's export box and, with recurse, spreads the change. Checking a category:
        /// each type is set when the call recurses into it, and each type then sets its materials.
        /// Unchecking a category clears each type directly. Each type's own call then unchecks the
        /// category again without recursing, so materials keep their values. Without recurse, only
        /// the node's own box changes.
        /// </summary>
        private void ToggleNodesExportSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            DataGridViewCheckBoxCell exportCell = node.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
            object tag = node.Tag;
            if (exportCell != null)
            {
                exportCell.Value = checkValue;
            }
                        
            if (!recurse)
                return;

            // A material, or a type being unchecked, does not go down any further. When
            // unchecking, it clears its parent's box with recursion off, so the parent's other
            // children are unaffected.
            if (tag is ExportMaterial || (tag is ExportObjectType && !checkValue))
            {
                if(!checkValue)
                {
                    ToggleNodesExportSelection(node.Parent, checkValue, false);
                }
            }
            else
            {
                // Categories, and types being checked, pass through here. The parent of each type
                // or material child is expanded before its cell is set.
                foreach (TreeGridNode childNode in node.Nodes)
                {
                    tag = childNode.Tag;
                    if (tag is ExportObjectType || tag is ExportMaterial)
                    {
                        exportCell = childNode.Cells[exportColumn.Index] as DataGridViewCheckBoxCell;
                        if (exportCell != null)
                        {
                            if (childNode.Parent != null && childNode.Parent.DataGridView != null && !childNode.Parent.IsExpanded)
                                childNode.Parent.Expand();

                            // While the change is being checked under recursion this test is
                            // false, and each child is instead set by its own recursive call. When
                            // unchecking, the child is cleared here and again in that call.
                            if ((!recurse && tag is ExportObjectType) || !checkValue)
                            {
                                exportCell.Value = checkValue;
                            }
                        }
                        if (recurse)
                            ToggleNodesExportSelection(childNode, checkValue, recurse);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a node's grouping box and keeps the grouped-by text in step. Material and adjacent
        /// rows are ignored. A type row writes Grouping to its object at once. With recurse, a
        /// category sets the box and text on each type, without writing Grouping to those objects,
        /// and unchecking a type also unchecks its category.
        /// </summary>
        private void ToggleNodesGroupSelection(TreeGridNode node, bool checkValue, bool recurse)
        {
            object tag = node.Tag;
            if (tag is ExportMaterial || tag is ExportAdjacentElement)
                return;

            DataGridViewCheckBoxCell groupingCell = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
            if (groupingCell != null)
            {
                groupingCell.Value = checkValue;
            }

            ExportObjectType exType = node.Tag as ExportObjectType;
            if(exType != null)
            {
                // Grouping is written to the object as soon as the box changes, not only when the
                // form's values are applied, so a change drops the Sigma file to update here.
                if (exType.Grouping != (bool)groupingCell.Value)
                {
                    exType.Grouping = (bool)groupingCell.Value;

                    //If adding grouping or removing grouping, remove the sigma file parameters in the config so that they're regenerated in the future
                    if (_config.UpdateSigmaFile)
                    {
                        _config.SigmaFileName = string.Empty;
                        _config.UpdateSigmaFile = false;
                    }
                }

                // Turning grouping on for a type with no groupings adds a default grouping on the
                // "Type Name" parameter with the value list ["*"], shown as "[Type Name]". That
                // default goes into the object's ParameterGroupings at once. Without such a
                // parameter the text is left as it was, but the cell still turns white.
                DataGridViewTextBoxCell groupingTextCell = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                if ((bool)groupingCell.Value)
                {
                    bool hasGrouping = exType.ParameterGroupings.Any();
                    if (hasGrouping)
                    {
                        groupingTextCell.Value = "[" + string.Join(";", exType.ParameterGroupings.Select(pair => pair.param.Definition.Name)) + "]";
                    }
                    else
                    {
                        var typeNameParam = exType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                        if (typeNameParam != null)
                        {
                            exType.ParameterGroupings.Add((typeNameParam, new List<string>() { "*" }));
                            groupingTextCell.Value = "[" + typeNameParam.Definition.Name + "]";
                        }
                            
                    }
                    
                    groupingTextCell.Style.BackColor = Color.White;
                }
                else
                {
                    // Turning grouping off empties the grouped-by text and greys the cell. The
                    // object's ParameterGroupings are kept.
                    groupingTextCell.Value = "";
                    groupingTextCell.Style.BackColor = SystemColors.Control;
                }
            }

            if (!recurse)
                return;

            if (tag is ExportObjectType)
            {
                if (!checkValue)
                {
                    ToggleNodesGroupSelection(node.Parent, checkValue, false);
                }
            }
            else
            {
                // Each type child gets the same text refresh as a single type above, including the
                // default "Type Name" grouping. Its Grouping property is left for
                // UpdateConfigurationFromForm to copy.
                foreach (TreeGridNode childNode in node.Nodes)
                {
                    tag = childNode.Tag;
                    ExportObjectType exObjType = tag as ExportObjectType;
                    if (exObjType != null)
                    {
                        groupingCell = childNode.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                        if (groupingCell != null)
                        {
                            if (childNode.Parent != null && childNode.Parent.DataGridView != null && !childNode.Parent.IsExpanded)
                                childNode.Parent.Expand();

                            groupingCell.Value = checkValue;

                            DataGridViewTextBoxCell groupingTextCell = childNode.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                            if ((bool)groupingCell.Value)
                            {
                                bool hasGrouping = exObjType.ParameterGroupings.Any();
                                if (hasGrouping)
                                {
                                    groupingTextCell.Value = "[" + string.Join(";", exObjType.ParameterGroupings.Select(pair => pair.param.Definition.Name)) + "]";
                                }
                                else
                                {
                                    var typeNameParam = exObjType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                                    if (typeNameParam != null)
                                    {
                                        exObjType.ParameterGroupings.Add((typeNameParam, new List<string>() { "*" }));
                                        groupingTextCell.Value = "[" + typeNameParam.Definition.Name + "]";
                                    }
                                }

                                groupingTextCell.Style.BackColor = Color.White;
                            }
                            else
                            {
                                groupingTextCell.Value = "";
                                groupingTextCell.Style.BackColor = SystemColors.Control;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up through Parent until it reaches a row tagged as a category. A category row
        /// returns itself. Every row that PopulateFormFromConfig builds sits under a category, so
        /// the walk ends there.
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
        /// Creates the verify window again only after it has been disposed, so one instance is
        /// shown and then brought forward on later clicks. It is owned by this form and does not
        /// block it.
        /// </summary>
        private void verifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_verifyForm == null || _verifyForm.IsDisposed)
                _verifyForm = new VerifyCategoryConfigurationForm(this, _config);

            // The lookup file name comes from the first object type of the first category in the
            // dictionaries' enumeration order. If the configuration has no categories, or that
            // category has no types, the window keeps the file name it already had.
            if (_config.Categories.Count > 0 && _config.Categories.Values.First().ObjectTypes.Count > 0)
            {
                var firstCategory = _config.Categories.Values.First();
                var firstObjType = firstCategory.ObjectTypes.Values.First();

                string fileName = _exportConfigurationData.GetLookupSigmaFileName(firstObjType, _config.ObjectTypeCostReferenceParameter);
                _verifyForm.SigmaLookupFileName = fileName;
            }

            if (_verifyForm.Visible)
                _verifyForm.Activate();
            else
                _verifyForm.Show(this);
        }

        /// <summary>
        /// Builds a snapshot of every row in tree order, including categories and adjacent
        /// elements, with null cells turned into "" or false. Each line keeps its node so GotoLine
        /// can return to it.
        /// </summary>
        internal List<CategoryConfigLine> GetCategoryConfigLines()
        {
            List<CategoryConfigLine> lines = new List<CategoryConfigLine>();
            foreach (TreeGridNode node in GetAllGridRows())
            {
                CategoryConfigLine line = new CategoryConfigLine()
                {
                    Node = node,
                    Name = node.Cells[treeColumn.Index].Value == null ? "" : node.Cells[treeColumn.Index].Value.ToString(),
                    Description = node.Cells[descriptionColumn.Index].Value == null ? "" : node.Cells[descriptionColumn.Index].Value.ToString(),
                    Code = node.Cells[primaryCodeColumn.Index].Value == null ? "" : node.Cells[primaryCodeColumn.Index].Value.ToString(),
                    Export = (node.Cells[exportColumn.Index].Value == null) ? false : (bool)node.Cells[exportColumn.Index].Value,
                    QuantityField = node.Cells[quantityFieldColumn.Index].Value == null ? "" : node.Cells[quantityFieldColumn.Index].Value.ToString(),
                    Unit = node.Cells[unitColumn.Index].Value == null ? "" : node.Cells[unitColumn.Index].Value.ToString()
                };

                lines.Add(line);
            }

            return lines;
        }

        /// <summary>
        /// Opens the node's ancestors, starting with its own parent and moving up, then scrolls its
        /// row to the top. RowIndex is read only after the ancestors are open. The node's code cell
        /// becomes current and its row is selected.
        /// </summary>
        internal void GotoLine(CategoryConfigLine line)
        {
            TreeGridNode node = line.Node;
            TreeGridNode parent = node.Parent;
            while (parent != null)
            {
                parent.Expand();
                parent = parent.Parent;
            }

            treeGridView1.FirstDisplayedScrollingRowIndex = node.RowIndex;
            treeGridView1.Refresh();

            treeGridView1.CurrentCell = node.Cells[primaryCodeColumn.Index];
            node.Selected = true;
        }

        /// <summary>
        /// Sets the grouping box on every type row and refreshes the grouped-by text, adding the
        /// default "Type Name" grouping to a type that has none. Grouping itself is not written
        /// here, so the objects take it up only in UpdateConfigurationFromForm. The cell turns
        /// white even when no grouping could be shown.
        /// </summary>
        private void menuGroupAllOnObjectTypeName_Click(object sender, EventArgs e)
        {
            foreach (TreeGridNode node in GetAllGridRows())
            {
                object data = node.Tag;
                if (data is ExportObjectType)
                {
                    DataGridViewCheckBoxCell groupingCell = node.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                    if (groupingCell != null)
                    {
                        groupingCell.Value = true;

                        var groupingTextCell = node.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;

                        ExportObjectType exObjType = data as ExportObjectType;
                        bool hasGrouping = exObjType.ParameterGroupings.Any();
                        if (hasGrouping)
                        {
                            groupingTextCell.Value = "[" + string.Join(";", exObjType.ParameterGroupings.Select(pair => pair.param.Definition.Name)) + "]";
                        }
                        else
                        {
                            var typeNameParam = exObjType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                            if (typeNameParam != null)
                            {
                                exObjType.ParameterGroupings.Add((typeNameParam, new List<string>() { "*" }));
                                groupingTextCell.Value = "[" + typeNameParam.Definition.Name + "]";
                            }
                        }

                        groupingTextCell.Style.BackColor = Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Switches grouping off on every type row. Unlike the single-type path, the grouped-by
        /// text is kept rather than emptied.
        /// </summary>
        private void menuGroupNone_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in GetAllGridRows())
            {
                object data = row.Tag;                
                if (data is ExportObjectType)
                {
                    DataGridViewCheckBoxCell groupingCell = row.Cells[groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
                    if (groupingCell != null)
                    {
                        // Unlike switching off one type, this greys the grouped-by text but keeps
                        // it. Grouping is set on the object immediately, and a change drops the
                        // Sigma file to update.
                        groupingCell.Value = false;
                        ExportObjectType exObjType = data as ExportObjectType;
                        if (exObjType != null)
                        {
                            if (exObjType.Grouping != (bool)groupingCell.Value)
                            {
                                exObjType.Grouping = (bool)groupingCell.Value;

                                //If adding grouping or removing grouping, remove the sigma file parameters in the config so that they're regenerated in the future
                                if (_config.UpdateSigmaFile)
                                {
                                    _config.SigmaFileName = string.Empty;
                                    _config.UpdateSigmaFile = false;
                                }
                            }
                            var groupingTextCell = row.Cells[groupedByColumn.Index] as DataGridViewTextBoxCell;
                            groupingTextCell.Style.BackColor = SystemColors.Control;
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Expand All &gt; Object Types opens only the top-level categories, so types show but
        /// their materials stay closed.
        /// </summary>
        private void objectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, false);
        }

        /// <summary>
        /// Expand All &gt; Object Types and Materials also opens every type beneath them.
        /// </summary>
        private void objectTypesMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Expand(treeGridView1.Nodes, true);
        }

        /// <summary>
        /// Collapse All &gt; Object Types closes only the categories. The open or closed state of
        /// the types beneath them is kept.
        /// </summary>
        private void objectTypesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, false);
        }

        /// <summary>
        /// Collapse All &gt; Object Types and Materials closes every node.
        /// </summary>
        private void objectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Collapse(treeGridView1.Nodes, true);
        }

        /// <summary>
        /// When recursive, children are closed before their parent, so a category opened later
        /// shows its types closed.
        /// </summary>
        private void Collapse(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                if (recursive && node.HasChildren)
                    Collapse(node.Nodes, true);

                node.Collapse();
            }
        }

        /// <summary>
        /// Each parent is opened before its children, so the children are in the grid when their
        /// turn comes.
        /// </summary>
        private void Expand(TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (TreeGridNode node in nodes)
            {
                node.Expand();

                if (recursive && node.HasChildren)
                    Expand(node.Nodes, true);
            }
        }

        /// <summary>
        /// Checking Export All checks categories, types and materials and then closes the whole
        /// tree. Unchecking clears those boxes, so choices made one by one before checking it are
        /// lost. Adjacent elements are untouched either way, although UpdateConfigurationFromForm
        /// exports every row while the box is checked.
        /// </summary>
        private void cbExportAll_CheckedChanged(object sender, EventArgs e)
        {
            if (cbExportAll.Checked)
            {
                menuSelectAllObjectTypesAndMaterials_Click(sender, e);
                Collapse(this.treeGridView1.Nodes, true);
            }
            else
            {
                menuDeselectAllObjectTypesAndMaterials_Click(sender, e);
            }
        }

        /// <summary>
        /// Writes straight into the configuration, so the setting stays changed even if the dialog
        /// is cancelled.
        /// </summary>
        private void hideGroupingText_CheckedChanged(object sender, EventArgs e)
        {
            _config.HideGroupingText = this.hideGroupingText.Checked;
        }
    }
}
