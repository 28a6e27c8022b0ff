/*
 * Shows an export configuration as a tree grid of categories, object types, materials and adjacent
 * elements, and lets the user set Export and Group checkboxes on it, directly or through the Tools
 * menu, the '...' grouping dialog and a regex filter. The grid cells are the working copy. Each
 * row's Tag holds the configuration object it stands for, and initialGrouping keeps each type's
 * Grouping as it was when the grid was filled. PopulateFormFromConfig must run first, from the
 * constructor, because UpdateConfigurationFromForm looks up every type row in initialGrouping when
 * it copies the Export and Grouping cells back. Not every change waits for that step: unchecking
 * or checking a single type's grouping and "Group none" write Grouping straight to the type, and
 * the "Type Name" fallback adds to a type's ParameterGroupings at once. OK closes the dialog only
 * when VerifyFormData finds a checked row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AlviRia.Sigma.Integrations.Revit2021.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2021.Grouping;

namespace AlviRia.Sigma.Integrations.Revit2021.SigmaWizard
{
    /// <summary>
    /// Dialog showing categories, then types, then materials and adjacent elements as a tree, with
    /// Export and Group checkboxes per row. Results reach the export configuration only through
    /// UpdateConfigurationFromForm.
    /// </summary>
    public class WizardCategoryConfigurationForm : Form
    {
        #region Windows Designer Components

        /// <summary>
        /// Holds components that need disposal. The Tools context menu is created with this
        /// container, so Dispose releases the menu through it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Each row's Tag holds the configuration object it stands for, and its cells are the
        /// working copy that UpdateConfigurationFromForm reads back.
        /// </summary>
        private ExpandableGridView.TreeGridView treeGridView1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Label lblGroupByHelp;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel pnlLine;
        private System.Windows.Forms.TextBox txtFilter;
        private System.Windows.Forms.Button btnFilter;
        private System.Windows.Forms.Label label2;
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
        /// Added to the grid first, so its index is 0. PopulateFormFromConfig writes its labels to
        /// Cells[0], and the Space key handler tests for ColumnIndex 0.
        /// </summary>
        private ExpandableGridView.TreeGridColumn treeColumn;
        private DataGridViewCheckBoxColumn exportColumn;
        /// <summary>
        /// Declared as a text column, but PopulateFormFromConfig puts a checkbox cell into it on
        /// category and type rows. Material and adjacent rows keep the text cell, so the handlers
        /// that use 'as DataGridViewCheckBoxCell' skip those rows.
        /// </summary>
        private DataGridViewTextBoxColumn groupingActiveColumn;
        /// <summary>
        /// A text column whose cell is replaced by a '...' button cell only on types that offer
        /// grouping parameters.
        /// </summary>
        private DataGridViewTextBoxColumn groupingBtnColumn;
        /// <summary>
        /// Read-only text in the form "[A;B]". The grouping handlers set its background to white
        /// when grouping is turned on and to SystemColors.Control when it is turned off.
        /// </summary>
        private DataGridViewTextBoxColumn groupedByColumn;

        /// <summary>
        /// The component container is disposed only on an explicit dispose, when disposing is true.
        /// The base form then releases its own controls.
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
        /// Builds the layout: grid columns in the order tree, Export, Group, button, Grouped by;
        /// the filter box and button; the Tools menu with its sub-items; and OK and Cancel. Cancel
        /// closes the dialog through its DialogResult alone, while OK goes through btnOK_Click.
        /// This must run before PopulateFormFromConfig, which fills the grid created here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardCategoryConfigurationForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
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
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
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
            this.label1.Text = "Specify which elements and materials you would like to export based on category a" +
    "nd type.";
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
            this.treeGridView1.NodeExpanding += new ExpandableGridView.ExpandingEventHandler(this.treeGridView1_NodeExpanding);
            this.treeGridView1.TextButtonClicked += new ExpandableGridView.TextButtonClickedEventHandler(this.treeGridView1_TextButtonClicked);
            this.treeGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.treeGridView1_CellContentClick);
            this.treeGridView1.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.treeGridView1_CellEnter);
            this.treeGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeGridView1_KeyDown);
            // 
            // txtFilter
            // 
            this.txtFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFilter.Location = new System.Drawing.Point(657, 56);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(139, 21);
            this.txtFilter.TabIndex = 20;
            this.txtFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFilter_KeyDown);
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
            this.btnFilter.Click += new System.EventHandler(this.btnFilter_Click);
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
            this.objectTypesToolStripMenuItem1.Size = new System.Drawing.Size(215, 22);
            this.objectTypesToolStripMenuItem1.Text = "&Object Types";
            this.objectTypesToolStripMenuItem1.Click += new System.EventHandler(this.objectTypesToolStripMenuItem1_Click);
            // 
            // objectTypesAndMaterialsToolStripMenuItem
            // 
            this.objectTypesAndMaterialsToolStripMenuItem.Name = "objectTypesAndMaterialsToolStripMenuItem";
            this.objectTypesAndMaterialsToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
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
            this.objectTypesToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            this.objectTypesToolStripMenuItem.Text = "&Object Types";
            this.objectTypesToolStripMenuItem.Click += new System.EventHandler(this.objectTypesToolStripMenuItem_Click);
            // 
            // objectTypesMaterialsToolStripMenuItem
            // 
            this.objectTypesMaterialsToolStripMenuItem.Name = "objectTypesMaterialsToolStripMenuItem";
            this.objectTypesMaterialsToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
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
            this.menuSelectAllObjectTypes.Size = new System.Drawing.Size(266, 22);
            this.menuSelectAllObjectTypes.Text = "&Object Types";
            this.menuSelectAllObjectTypes.Click += new System.EventHandler(this.menuSelectAllObjectTypes_Click);
            // 
            // menuSelectAllObjectTypesAndMaterials
            // 
            this.menuSelectAllObjectTypesAndMaterials.Name = "menuSelectAllObjectTypesAndMaterials";
            this.menuSelectAllObjectTypesAndMaterials.Size = new System.Drawing.Size(266, 22);
            this.menuSelectAllObjectTypesAndMaterials.Text = "Object Types and &Materials";
            this.menuSelectAllObjectTypesAndMaterials.Click += new System.EventHandler(this.menuSelectAllObjectTypesAndMaterials_Click);
            // 
            // categoryObjectTypesToolStripMenuItem
            // 
            this.categoryObjectTypesToolStripMenuItem.Name = "categoryObjectTypesToolStripMenuItem";
            this.categoryObjectTypesToolStripMenuItem.Size = new System.Drawing.Size(266, 22);
            this.categoryObjectTypesToolStripMenuItem.Text = "&Category Object Types";
            this.categoryObjectTypesToolStripMenuItem.Click += new System.EventHandler(this.categoryObjectTypesToolStripMenuItem_Click);
            // 
            // categoryObjectTypesAndMaterialsToolStripMenuItem
            // 
            this.categoryObjectTypesAndMaterialsToolStripMenuItem.Name = "categoryObjectTypesAndMaterialsToolStripMenuItem";
            this.categoryObjectTypesAndMaterialsToolStripMenuItem.Size = new System.Drawing.Size(266, 22);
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
            this.menuItemizeAllObjectTypes.Click+= new System.EventHandler(this.menuGroupAllOnObjectTypeName_Click);
            // 
            // menuItemizeNone
            // 
            this.menuItemizeNone.Name = "menuItemizeNone";
            this.menuItemizeNone.Size = new System.Drawing.Size(142, 22);
            this.menuItemizeNone.Text = "Group &none";
            this.menuItemizeNone.Click+= new System.EventHandler(this.menuGroupNone_Click);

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
            dataGridViewCellStyle4.Padding = new System.Windows.Forms.Padding(10, 2, 10, 2);
            this.groupingBtnColumn.DefaultCellStyle = dataGridViewCellStyle4;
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

        #endregion Windows Designer Components

        /// <summary>
        /// Holds each object type's Grouping value as it was when the grid was filled. The handlers
        /// change Grouping on the types while the dialog is open, so UpdateConfigurationFromForm
        /// compares the final checkbox against this value and not against Grouping. A type missing
        /// from this dictionary makes that lookup throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ExportObjectType, bool> initialGrouping = new Dictionary<ExportObjectType, bool>();

        /// <summary>
        /// Both arguments are required. The configuration is only read here to fill the grid;
        /// changes reach it only through UpdateConfigurationFromForm.
        /// </summary>
        public WizardCategoryConfigurationForm(ExportConfiguration.ExportConfiguration config, IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();

            if (config == null) throw new System.ArgumentNullException("config");
            if (exportConfigurationData == null) throw new System.ArgumentNullException("exportConfigurationData");

            // Also fills initialGrouping, which UpdateConfigurationFromForm needs for its per-type
            // lookups.
            PopulateFormFromConfig(config);
        }

        /// <summary>
        /// Adds one row for each category, type, material and adjacent element. Each row's Tag
        /// holds that configuration object, and column 0 holds a label prefixed "Category: ",
        /// "Type: ", "Material: " or "Adjacent: ". The filter regex is matched against these
        /// labels.
        /// </summary>
        private void PopulateFormFromConfig(ExportConfiguration.ExportConfiguration config)
        {
            // The constructor already rejects a null config, so this guard does not trigger on
            // that path.
            if (config == null) return;
            treeGridView1.Rows.Clear();

            // Categories are taken in descending name order and each is inserted at row 0, so the
            // grid ends up listing them in ascending order. rowIndex is reset for every category,
            // so every insert lands at the top.
            foreach (var category in config.Categories.Values.OrderByDescending(cat => cat.Name))
            {
                int rowIndex = 0;
                var categoryNode = new ExpandableGridView.TreeGridNode();
                treeGridView1.Nodes.Insert(rowIndex, categoryNode);
                rowIndex++;

                categoryNode.Cells[0].Value = string.Format("Category: {0}", category.Name);
                // Export cells get the bool straight from the configuration, so the bool casts in
                // UpdateConfigurationFromForm and VerifyFormData hold for every populated row.
                categoryNode.Cells[this.exportColumn.Index].Value = category.Export;
                // A category counts as grouped only when every object type groups. A category with
                // no object types gets true, because All on an empty sequence returns true.
                categoryNode.Cells[this.groupingActiveColumn.Index] =  new System.Windows.Forms.DataGridViewCheckBoxCell() {ValueType = typeof(bool), Value= category.ObjectTypes.All(t => t.Value.Grouping)};
                categoryNode.Tag = category;
                categoryNode.DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;

                foreach (var objectType in category.ObjectTypes.Values.OrderBy(o => o.Name))
                {
                    var hasSelectedParameters = objectType.ParameterGroupings.Any();
                    var objectTypeNode = new ExpandableGridView.TreeGridNode();
                    categoryNode.Nodes.Add(objectTypeNode);

                    objectTypeNode.Cells[0].Value = string.Format("Type: {0}", objectType.Name);
                    objectTypeNode.Cells[this.exportColumn.Index].Value = objectType.Export;
                    // Every type row gets a grouping checkbox, whether or not it offers grouping
                    // parameters. This is why the cast in UpdateConfigurationFromForm and the
                    // Grouping assignment in ToggleNodesGroupSelection hold for all types.
                    objectTypeNode.Cells[this.groupingActiveColumn.Index] = new System.Windows.Forms.DataGridViewCheckBoxCell() {ValueType = typeof(bool), Value= objectType.Grouping};
                    if (objectType.AvailableGroupingParameters.Any())
                    {
                        // Only types that offer grouping parameters get a button cell. Other rows
                        // keep the column's text cell, and the click handler checks for a button
                        // cell before opening the grouping dialog.
                        objectTypeNode.Cells[this.groupingBtnColumn.Index].ValueType = typeof(System.Windows.Forms.DataGridViewButtonCell);
                        objectTypeNode.Cells[this.groupingBtnColumn.Index] = new System.Windows.Forms.DataGridViewButtonCell() {Value = "..."};
                        // For example, parameters "Type Name" and "Level" are shown as "[Type
                        // Name;Level]". With no parameters chosen, the text is empty.
                        objectTypeNode.Cells[this.groupedByColumn.Index].Value = hasSelectedParameters ? $"[{string.Join(";", objectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name))}]" : "" ;
                        // The "Grouped by" text above is filled even when grouping is off. A type
                        // that has saved parameters but no active grouping still lists them, only
                        // greyed.
                        if(!objectType.Grouping){
                            // A grey background marks a type whose grouping is off. The grouping
                            // paths switch it back to white when grouping is turned on.
                            objectTypeNode.Cells[this.groupedByColumn.Index].Style.BackColor = System.Drawing.SystemColors.Control;
                        }
                    }
                    objectTypeNode.Tag = objectType;
                    // Recorded once per type, before any handler can change Grouping.
                    initialGrouping[objectType] = objectType.Grouping;
                    // Expand is called only on a node that already belongs to a grid. A type
                    // selected for export opens its category.
                    if(objectType.Export && categoryNode.DataGridView != null){categoryNode.Expand();}

                    foreach (var material in objectType.Materials.Values.OrderByDescending(o => o.Name))
                    {
                        var materialNode = new ExpandableGridView.TreeGridNode();
                        objectTypeNode.Nodes.Add(materialNode);
                        materialNode.Cells[0].Value = string.Format("Material: {0}", material.Name);
                        materialNode.Cells[this.exportColumn.Index].Value = material.Export;

                        materialNode.Tag = material;
                        // A checked material opens its type row, in the same way that a checked
                        // type opens its category.
                        if(material.Export && objectTypeNode.DataGridView != null){
                            objectTypeNode.Expand();
                        }
                    }

                    // Adjacent rows are added after all materials, so under each type the
                    // materials come first.
                    foreach (var adjacent in objectType.AdjacentElements.Values.OrderByDescending(o => o.Name))
                    {
                        var adjacentNode = new ExpandableGridView.TreeGridNode();
                        adjacentNode.Cells[0].Value = string.Format("Adjacent: {0}", adjacent.Name);
                        adjacentNode.Cells[this.exportColumn.Index].Value = adjacent.Export;
                        adjacentNode.Tag = adjacent;

                        objectTypeNode.Nodes.Add(adjacentNode);
                        if(adjacent.Export && objectTypeNode.DataGridView != null){
                            objectTypeNode.Expand();
                        }
                    }
                }
            }
        }

        private void treeGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            // Space on the tree column toggles the current row's node open or closed.
            if (e.KeyCode == Keys.Space && this.treeGridView1.CurrentCell.ColumnIndex == 0)
                ExpandCollapseGridNode(this.treeGridView1.CurrentRow.RowIndex, false);
        }

        /// <summary>
        /// Acts on the clicked column: the export checkbox, the grouping checkbox, or the '...'
        /// button. Clicks in the tree column or the "Grouped by" column do nothing here.
        /// </summary>
        private void treeGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // A negative row index is the column header row.
            if (e.RowIndex < 0) return;
            ExpandableGridView.TreeGridNode node = treeGridView1.Rows[e.RowIndex] as ExpandableGridView.TreeGridNode;

            if (node != null)
            {
                // exportColumn
                if (e.ColumnIndex == this.exportColumn.Index)
                {
                    System.Windows.Forms.DataGridViewCheckBoxCell checkValue = node.Cells[this.exportColumn.Index] as System.Windows.Forms.DataGridViewCheckBoxCell;

                    if(checkValue != null)
                    {
                        // The grid is EditProgrammatically, so clicking a checkbox does not change
                        // it; this handler computes the new value itself. A null cell value
                        // negates to null and is treated as unchecked, so the first click checks
                        // it.
                        bool? newValue = !(bool?)checkValue.Value;
                        // A single-level cascade. Checking a category checks its types but not
                        // their materials. Unchecking a type also unchecks its materials.
                        ToggleNodesExportSelection(node, newValue ?? true, false);
                    }
                }

                // groupingActiveColumn
                else if(e.ColumnIndex == this.groupingActiveColumn.Index){
                    // On material and adjacent rows this cell is still a text cell, so the cast
                    // gives null and the click is ignored.
                    System.Windows.Forms.DataGridViewCheckBoxCell groupingValue = node.Cells[this.groupingActiveColumn.Index] as System.Windows.Forms.DataGridViewCheckBoxCell;
                    if(groupingValue != null){
                        bool? newValue = !(bool?)groupingValue.Value;
                        // With recurse set to true, clicking a category sets every child type, and
                        // unchecking a type also clears its category's box.
                        ToggleNodesGroupSelection(node, newValue ?? true, true);
                    }
                }

                // groupingBtnColumn
                else if (e.ColumnIndex == this.groupingBtnColumn.Index && node.Cells[this.groupingBtnColumn.Index] is System.Windows.Forms.DataGridViewButtonCell && node.Tag is ExportConfiguration.ExportObjectType)
                {
                    // The dialog receives the row's own type object. The row is refreshed
                    // afterwards from that object, so the dialog's effect is read only through it.
                    using (var form = new GroupingConfiguration(node.Tag as ExportConfiguration.ExportObjectType))
                    {
                        // ShowDialog returns a nullable bool here. A null result is treated the
                        // same as cancel, and nothing on the row is refreshed.
                        if (form.ShowDialog ().GetValueOrDefault()) {
                            var groupingCheckbox = node.Cells[this.groupingActiveColumn.Index] as System.Windows.Forms.DataGridViewCheckBoxCell;

                            if(groupingCheckbox != null){
                                // The checkbox is read back from the type object. initialGrouping
                                // is left as it was, so UpdateConfigurationFromForm still compares
                                // against the value from when the grid was filled.
                                groupingCheckbox.Value = (node.Tag as ExportConfiguration.ExportObjectType).Grouping;
                            }

                            var columnGroupings = node.Cells[this.groupedByColumn.Index] as System.Windows.Forms.DataGridViewTextBoxCell;

                            if(columnGroupings != null){
                                // After the dialog, the text is rebuilt from the type's current
                                // groupings. With none, it shows "[]".
                                columnGroupings.Value = $"[{string.Join(";", (node.Tag as ExportConfiguration.ExportObjectType).ParameterGroupings.Select(pair => pair.Item1.Definition.Name))}]";
                                columnGroupings.Style.BackColor = System.Drawing.Color.White;
                            }
                        }
                        form.Close(); 
                    }
                }
            }
        }

        /// <summary>
        /// Starts the recursive search from the top-level category nodes.
        /// </summary>
        private bool ExpandCollapseGridNode(int rowIndex, bool expandOnly)
        {
            return ExpandCollapseGridNode(treeGridView1.Nodes, rowIndex, expandOnly);
        }

        /// <summary>
        /// Depth-first search for the node at the given grid row index; it stops at the first
        /// match. With expandOnly the node is always expanded; otherwise its state is toggled.
        /// </summary>
        private bool ExpandCollapseGridNode(ExpandableGridView.TreeGridNodeCollection nodes, int rowIndex, bool expandOnly)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                ExpandableGridView.TreeGridNode node = nodes[i];
                if (node.RowIndex == rowIndex)
                {
                    // For example, with expandOnly false an open node is collapsed and a closed
                    // node is expanded. With expandOnly true an open node just gets Expand called
                    // again.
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
                bool found = ExpandCollapseGridNode(node.Nodes, rowIndex, expandOnly);
                if (found)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Row tags hold the configuration's own category, type, material and adjacent objects, so
        /// those objects are updated in place. Only ExportAllCategories and the sigma file fields
        /// are written to _config itself. Every row's export cell, and every type row's grouping
        /// cell, must hold a bool, or the casts throw.
        /// </summary>
        internal void UpdateConfigurationFromForm(ExportConfiguration.ExportConfiguration _config)
        {
            // Set to false on every call, even when every row is checked, because the choice now
            // comes from the individual rows.
            _config.ExportAllCategories = false;

            // Includes rows hidden by the filter and rows inside collapsed nodes, so filtering
            // never changes what is written back.
            List<ExpandableGridView.TreeGridNode> gridRows = GetAllGridRows();
            foreach (var row in gridRows)
            {
                Object obj = row.Tag;
                ExportCategory category = obj as ExportConfiguration.ExportCategory;
                
                // A category contributes only its Export value. Its grouping checkbox just mirrors
                // its types and is not written back.
                if (category != null)
                {
                    category.Export = (bool)row.Cells[this.exportColumn.Index].Value;
                }

                ExportObjectType objectType = obj as ExportConfiguration.ExportObjectType;
                if (objectType != null)
                {
                    objectType.Export = (bool)row.Cells[this.exportColumn.Index].Value;

                    var selection = (bool)row.Cells[this.groupingActiveColumn.Index].Value;
                    // Only a real change to grouping invalidates the saved sigma file.
                    if(initialGrouping[objectType] != selection){
                        // A type whose final checkbox equals its starting value is not written
                        // here, so it keeps whatever Grouping the handlers already stored on it.
                        objectType.Grouping = selection;
                        if (_config.UpdateSigmaFile)
                        {
                            //force sigma save
                            _config.SigmaFileName = string.Empty;
                            // After this runs once, later changed types in the same loop skip this
                            // block, because UpdateSigmaFile is now false.
                            _config.UpdateSigmaFile = false;
                        }
                    }
                }

                ExportMaterial material = obj as ExportConfiguration.ExportMaterial;
                if (material != null)
                {
                    material.Export = (bool)row.Cells[this.exportColumn.Index].Value;
                }

                ExportAdjacentElement adjacent = obj as ExportConfiguration.ExportAdjacentElement;
                if (adjacent != null)
                {
                    adjacent.Export = (bool)row.Cells[this.exportColumn.Index].Value;
                }
            }
        }

        private void treeGridView1_TextButtonClicked(object sender, ExpandableGridView.TextButtonClickedEventArgs e)
        {}

        /// <summary>
        /// The text button in a cell is shown only on type and material rows.
        /// </summary>
        private void treeGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = treeGridView1.Rows[e.RowIndex];
            ExpandableGridView.DataGridViewTextButtonCell cell = (row.Cells[e.ColumnIndex] as ExpandableGridView.DataGridViewTextButtonCell);
            if (cell != null)
                cell.ShowButton = (row.Tag is ExportConfiguration.ExportObjectType || row.Tag is ExportConfiguration.ExportMaterial);
        }

        /// <summary>
        /// Setting DialogResult closes the modal form. When validation fails, the form stays open
        /// after the message.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // The dialog closes with OK only when at least one row is checked for export.
            if (VerifyFormData())
                DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Scans every row from GetAllGridRows, including rows that are hidden or collapsed, so a
        /// checked row the user cannot see still lets the dialog close.
        /// </summary>
        private bool VerifyFormData()
        {
            bool atLeastOneCategorySelected = false;

            List<ExpandableGridView.TreeGridNode> gridRows = GetAllGridRows();
            foreach (var row in gridRows)
            {
                // Any checked row counts here, at any level, not only category rows. Rows with a
                // null export value are skipped.
                if ((row.Cells[this.exportColumn.Index].Value != null) && (bool) row.Cells[this.exportColumn.Index].Value)
                {
                    atLeastOneCategorySelected = true;
                    break;
                }
            }

            if (!atLeastOneCategorySelected)
            {
                // A true result is returned only after at least one checked export cell is found;
                // otherwise this message is shown and false is returned.
                MessageBox.Show ("Please select at least one category to export.", "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return atLeastOneCategorySelected;
        }

        /// <summary>
        /// Does the same as pressing Return in the filter box.
        /// </summary>
        private void btnFilter_Click(object sender, System.EventArgs e)
        {
            this.Search (this.txtFilter.Text);
        }

        /// <summary>
        /// Search calls this once for each ancestor of a matching row, so upper levels can be
        /// expanded more than once in a single search.
        /// </summary>
        private void ExpandNodeRecursivelyFromTop(ExpandableGridView.TreeGridNode node)
        {
            if (node == null)
                return;
            // Ancestors are expanded before the node itself, from the top of the tree down.
            ExpandNodeRecursivelyFromTop(node.Parent);
            node.Expand();
        }

        private void Search(string searchFor)
        {
            // The filter text is used as a regular expression, not a literal, so characters like
            // '.' or '(' act as pattern syntax. Text that is not a valid pattern leaves the grid
            // as it is. An empty pattern matches every row, so all rows
            // become visible and nothing is expanded.
            System.Text.RegularExpressions.Regex regex;
            try
            {
                // IgnoreCase lets "wall" match "Type: Wall". Because labels begin with their
                // prefix, "^Wall" matches none of the rows, while "Type: Wall" matches only type
                // rows.
                regex = new System.Text.RegularExpressions.Regex(searchFor, System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                return;
            }
            var rows = GetAllGridRows();

            foreach (var row in rows)
            {
                // Tree cells hold the prefixed labels set in PopulateFormFromConfig. A null cell
                // is matched as an empty string.
                string val = row.Cells[treeColumn.Index].Value == null ? "" : (string)row.Cells[treeColumn.Index].Value;
                if (!regex.IsMatch(val))
                {
                    // Hiding a row only changes what is shown. UpdateConfigurationFromForm and
                    // VerifyFormData still read hidden rows.
                    row.Visible = false;
                    continue;
                }

                // This relies on GetAllGridRows returning parents before their children. A parent
                // hidden earlier in the loop is made visible again here when one of its
                // descendants matches.
                for (var p = (ExpandableGridView.TreeGridNode)row; p != null; p = p.Parent)
                {
                    p.Visible = true;
                    if (!String.IsNullOrEmpty(searchFor))
                        ExpandNodeRecursivelyFromTop(p);
                }
            }
        }

        /// <summary>
        /// Flattens the tree in pre-order, so each node comes before all its descendants and they
        /// come before its next sibling. For example: category A, type A1, material of A1, type A2,
        /// then category B. Hidden and collapsed rows are included.
        /// </summary>
        private List<ExpandableGridView.TreeGridNode> GetAllGridRows()
        {
            List<ExpandableGridView.TreeGridNode> rows = new List<ExpandableGridView.TreeGridNode>();
            GetAllGridRowsRecursively(rows, treeGridView1.Nodes);
            return rows;
        }

        private void GetAllGridRowsRecursively(List<ExpandableGridView.TreeGridNode> rows, ExpandableGridView.TreeGridNodeCollection nodes)
        {
            foreach (ExpandableGridView.TreeGridNode node in nodes)
            {
                rows.Add(node);
                GetAllGridRowsRecursively(rows, node.Nodes);
            }
        }

        /// <summary>
        /// Children hidden by an earlier filter become visible again whenever their parent is
        /// expanded.
        /// </summary>
        private void treeGridView1_NodeExpanding(object sender, ExpandableGridView.ExpandingEventArgs e)
        {
            // Only direct children are made visible. Hidden grandchildren stay hidden until their
            // own parent is expanded.
            var node = e.Node;
            foreach (ExpandableGridView.TreeGridNode child in node.Nodes)
            {
                child.Visible = true;
            }
        }

        private void txtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                Search(txtFilter.Text);
                // Marks the Return key as handled so it is not processed further after the search.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks only type rows. Categories, materials and adjacent rows keep their current export
        /// values.
        /// </summary>
        private void menuSelectAllObjectTypes_Click(object sender, System.EventArgs e)
        {
            List<ExpandableGridView.TreeGridNode> gridRows = GetAllGridRows ();
            foreach (var row in gridRows)
            {
                object tag = row.Tag;
                if (tag is ExportConfiguration.ExportObjectType)
                {
                    DataGridViewCheckBoxCell checkValue = (row.Cells[this.exportColumn.Index] as DataGridViewCheckBoxCell);
                    if (checkValue != null)
                    {
                        // As a side effect, the category of every type checked here ends up
                        // expanded. Parents not attached to a grid are left alone.
                        if (row.Parent != null && row.Parent.DataGridView != null && !row.Parent.IsExpanded)
                            row.Parent.Expand();
                        // Set directly rather than through ToggleNodesExportSelection, so the
                        // category's checkbox and the type's materials are not cascaded.
                        checkValue.Value = true;
                    }
                }
            }
        }

        private void btnTools_Click(object sender, System.EventArgs e)
        {
            // Opens the menu just below the button, aligned with its left edge.
            contextMenuTools.Show(btnTools, 0, btnTools.Height);
        }

        /// <summary>
        /// Checks type and material rows only. Category and adjacent rows keep their values.
        /// </summary>
        private void menuSelectAllObjectTypesAndMaterials_Click(object sender, System.EventArgs e)
        {
            List<ExpandableGridView.TreeGridNode> gridRows = GetAllGridRows ();
            foreach (ExpandableGridView.TreeGridNode node in gridRows)
            {
                object tag = node.Tag;
                if (tag is ExportConfiguration.ExportObjectType || tag is ExportConfiguration.ExportMaterial)
                {
                    DataGridViewCheckBoxCell checkValue = (node.Cells[this.exportColumn.Index] as DataGridViewCheckBoxCell);
                    if (checkValue != null)
                    {
                        if (node.Parent != null && node.Parent.DataGridView != null && !node.Parent.IsExpanded)
                            node.Parent.Expand();
                        checkValue.Value = true;
                    }
                }
            }
        }
        
        private void categoryObjectTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Works from the current row, whatever level it is at, by walking up to its category.
            // The loop in FindCategoryNode needs a category somewhere above that row.
            var node = FindCategoryNode(this.treeGridView1.CurrentRow);
            // With recurse false, the category's own cell and its direct type rows are checked.
            // Materials and adjacent rows keep their values.
            ToggleNodesExportSelection(node, true, false);
        }

        private void categoryObjectTypesAndMaterialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var node = FindCategoryNode(this.treeGridView1.CurrentRow);
            // Traced with recurse true: the category cell is set; each type is skipped by the rule
            // and then set in its own recursive call; each material is set in turn one level
            // further down. Adjacent rows stay unchanged.
            ToggleNodesExportSelection(node, true, true);
        }

        /// <summary>
        /// Always sets the given row's own export cell, whatever its level, and then applies the
        /// rule below to its type and material children. On a material or adjacent row only the row
        /// itself changes.
        /// </summary>
        private void ToggleNodesExportSelection(ExpandableGridView.TreeGridNode node, bool checkValue, bool recurse)
        {
            var checkValue2 = node.Cells[this.exportColumn.Index] as DataGridViewCheckBoxCell;
            var tag = node.Tag;
            if (checkValue2 != null)
            {
                checkValue2.Value = checkValue;
            }
            foreach (ExpandableGridView.TreeGridNode subNode in node.Nodes)
            {
                tag = subNode.Tag;
                if (tag is ExportConfiguration.ExportObjectType || tag is ExportConfiguration.ExportMaterial)
                {
                    checkValue2 = (subNode.Cells[this.exportColumn.Index] as DataGridViewCheckBoxCell);
                    if (checkValue2 != null)
                    {
                        // subNode.Parent is the node being toggled, so toggling a row that has
                        // type or material children also opens that row.
                        if (subNode.Parent != null && subNode.Parent.DataGridView != null && !subNode.Parent.IsExpanded)
                            subNode.Parent.Expand();
                        // Rows this rule changes directly. When not recursing, checking changes
                        // only direct object type children, while unchecking changes object types
                        // and materials alike. When recursing, each child sets its own cell
                        // through the recursive call. Adjacent-element rows are never touched. For
                        // example, checking a type row leaves its materials as they are, but
                        // unchecking it clears them.
                        if ((!recurse && tag is ExportConfiguration.ExportObjectType) || !checkValue)
                        {
                            checkValue2.Value = checkValue;
                        }
                    }
                    // Recursion reaches every type and material child, so with recurse true a
                    // category's change gets to its materials two levels down.
                    if (recurse)
                        ToggleNodesExportSelection(subNode, checkValue, recurse);
                }
            }
        }

        /// <summary>
        /// Sets the grouping checkbox of a category or type row. On a type row it also writes
        /// Grouping to the type at once and refreshes the "Grouped by" text and its colour.
        /// </summary>
        private void ToggleNodesGroupSelection(ExpandableGridView.TreeGridNode node, bool checkValue, bool recurse)
        {
            var tag = node.Tag;
            // Material and adjacent rows have no grouping, so they are left untouched, including
            // their cells.
            if (tag is ExportConfiguration.ExportMaterial || tag is ExportConfiguration.ExportAdjacentElement) return;

            var checkValue2 = node.Cells[this.groupingActiveColumn.Index] as DataGridViewCheckBoxCell;
            if (checkValue2 != null)
            {
                checkValue2.Value = checkValue;
            }

            // Only type rows carry Grouping. A category row skips this block and, when recurse is
            // true, goes on to the child loop below.
            var element = node.Tag as ExportConfiguration.ExportObjectType;

            if(element != null){
                // This assumes the type row has a grouping checkbox. PopulateFormFromConfig
                // creates one for every object type row.
                element.Grouping = (bool) checkValue2.Value;
                var columnGroupings = node.Cells[this.groupedByColumn.Index] as System.Windows.Forms.DataGridViewTextBoxCell;

                if((bool) checkValue2.Value){
                    var hasSelectedParameters = element.ParameterGroupings.Any();

                    if(hasSelectedParameters){
                        columnGroupings.Value = $"[{string.Join(";", element.ParameterGroupings.Select(pair => pair.Item1.Definition.Name))}]";
                    }
                    else{
                        // Fallback when grouping is switched on with no parameters chosen: group
                        // by "Type Name" with the single value "*". If the type offers no "Type
                        // Name" parameter, nothing is added and the "Grouped by" text stays as it
                        // was.
                        var parameter = element.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                        if(parameter != null){
                            // The pair is added to the type's own ParameterGroupings list, outside
                            // the grid cells, as soon as grouping is switched on.
                            element.ParameterGroupings.Add((parameter, new System.Collections.Generic.List<string>{"*"}));
                            columnGroupings.Value = $"[{parameter.Definition.Name}]";
                        }
                    }
                    columnGroupings.Style.BackColor = System.Drawing.Color.White;
                }
                else{
                    // Unchecking clears the text here. "Group none" instead keeps the text and
                    // only greys it.
                    columnGroupings.Value = "";
                    columnGroupings.Style.BackColor = System.Drawing.SystemColors.Control;
                }
            }

            if (!recurse) return;
            if(tag is ExportConfiguration.ExportObjectType){
                if (!checkValue)
                    {
                        // Unchecking one type clears only the category's checkbox, keeping the
                        // rule from the populate step that a category is grouped only if all its
                        // types are. Checking the last ungrouped type does not re-check the
                        // category.
                        ToggleNodesGroupSelection(node.Parent, checkValue, false);
                    }
            }else{
                // Category path: only the checkboxes and the "Grouped by" text of the child types
                // change here. Their Grouping property is left as it is and is read back from the
                // checkbox by UpdateConfigurationFromForm.
                foreach (ExpandableGridView.TreeGridNode subNode in node.Nodes)
                {
                    tag = subNode.Tag;
                    
                    var objectType = tag as ExportConfiguration.ExportObjectType;
                    if (objectType != null)
                    {
                        checkValue2 = (subNode.Cells[this.groupingActiveColumn.Index] as DataGridViewCheckBoxCell);
                        if (checkValue2 != null)
                        {
                            // This expands the category being toggled whenever it has at least one
                            // type child with a grouping checkbox.
                            if (subNode.Parent != null && subNode.Parent.DataGridView != null && !subNode.Parent.IsExpanded)
                                subNode.Parent.Expand();
                            checkValue2.Value = checkValue;

                            var columnGroupings = subNode.Cells[this.groupedByColumn.Index] as System.Windows.Forms.DataGridViewTextBoxCell;

                            if((bool) checkValue2.Value){
                                var hasSelectedParameters = objectType.ParameterGroupings.Any();

                                if(hasSelectedParameters){
                                    columnGroupings.Value = $"[{string.Join(";", objectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name))}]" ;
                                }
                                else{
                                    // The same "Type Name" fallback with the value "*" as the
                                    // single-type path, and it is added to the type's list at
                                    // once.
                                    var parameter = objectType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                                    if(parameter != null){
                                        objectType.ParameterGroupings.Add((parameter, new System.Collections.Generic.List<string>{"*"}));
                                        columnGroupings.Value = $"[{parameter.Definition.Name}]";
                                    }
                                }
                                columnGroupings.Style.BackColor = System.Drawing.Color.White;
                            }
                            else{
                                columnGroupings.Value = "";
                                columnGroupings.Style.BackColor = System.Drawing.SystemColors.Control;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up through the parents until it reaches a row tagged with a category. It returns
        /// the row itself if that row is already a category.
        /// </summary>
        private ExpandableGridView.TreeGridNode FindCategoryNode(ExpandableGridView.TreeGridNode node)
        {
            var tag = node.Tag;
            while (!(tag is ExportConfiguration.ExportCategory))
            {
                node = node.Parent;
                tag = node.Tag;
            }
            return node;
        }

        /// <summary>
        /// Clears the export cell on every row at every level, hidden rows included, with no
        /// cascade logic needed.
        /// </summary>
        private void menuDeselectAll_Click(object sender, System.EventArgs e)
        {
            List<ExpandableGridView.TreeGridNode> gridRows = GetAllGridRows ();
            foreach (var row in gridRows)
            {
                DataGridViewCheckBoxCell checkValue = (row.Cells[this.exportColumn.Index] as DataGridViewCheckBoxCell);
                if (checkValue != null)
                    checkValue.Value = false;
            }
        }

        /// <summary>
        /// Only type rows change. Category grouping checkboxes are not touched, so a category box
        /// that was unchecked stays unchecked after every type is grouped.
        /// </summary>
        private void menuGroupAllOnObjectTypeName_Click(object sender, System.EventArgs e)
        {
            List<ExpandableGridView.TreeGridNode> gridRows = GetAllGridRows ();
            foreach (ExpandableGridView.TreeGridNode row in gridRows)
            {
                object tag = row.Tag;
                if (tag is ExportConfiguration.ExportObjectType)
                {
                    DataGridViewCheckBoxCell checkValue = (row.Cells[this.groupingActiveColumn.Index] as DataGridViewCheckBoxCell);
                    if (checkValue != null)
                    {
                        // Only the checkbox is set here. Each type's Grouping property is taken
                        // from it later by UpdateConfigurationFromForm.
                        checkValue.Value = true;

                        var viewText = row.Cells[this.groupedByColumn.Index] as System.Windows.Forms.DataGridViewTextBoxCell;

                        var objectType = tag as ExportConfiguration.ExportObjectType;

                        var hasSelectedParameters = objectType.ParameterGroupings.Any();

                        if(hasSelectedParameters){
                            viewText.Value = $"[{string.Join(";", objectType.ParameterGroupings.Select(pair => pair.Item1.Definition.Name))}]";
                        }
                        else{
                            // The same "Type Name" fallback as in ToggleNodesGroupSelection; the
                            // pair goes into the type's list immediately.
                            var element = objectType.AvailableGroupingParameters.FirstOrDefault(d => d.Definition.Name == "Type Name");
                            if(element != null){
                                objectType.ParameterGroupings.Add((element, new System.Collections.Generic.List<string>{"*"}));
                                viewText.Value = $"[{element.Definition.Name}]";
                            }
                        }
                        // The background is set to white even when no "Type Name" parameter exists
                        // and the text stays unchanged.
                        viewText.Style.BackColor = System.Drawing.Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Only type rows change. Category grouping checkboxes keep their previous state.
        /// </summary>
        private void menuGroupNone_Click(object sender, System.EventArgs e)
        {
            List<ExpandableGridView.TreeGridNode> gridRows = GetAllGridRows ();
            foreach (var row in gridRows)
            {
                object tag = row.Tag;
                if (tag is ExportConfiguration.ExportObjectType)
                {
                    DataGridViewCheckBoxCell checkValue = (row.Cells[this.groupingActiveColumn.Index] as DataGridViewCheckBoxCell);
                    if (checkValue != null){
                        checkValue.Value = false;

                        var objectType = tag as ExportConfiguration.ExportObjectType;
                        if(objectType != null){
                            // Unlike "Group all", this writes Grouping to the type at once. The
                            // "Grouped by" text is kept and only shown greyed.
                            objectType.Grouping = (bool) checkValue.Value;
                        }
                        var viewText = row.Cells[this.groupedByColumn.Index] as System.Windows.Forms.DataGridViewTextBoxCell;
                        viewText.Style.BackColor = System.Drawing.SystemColors.Control;
                    }
                }
            }
        }

        /// <summary>
        /// Expand All &gt; Object Types is not recursive, so only the categories open.
        /// </summary>
        private void objectTypesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            Expand(treeGridView1.Nodes, false);
        }

        /// <summary>
        /// Expand All &gt; Object Types and Materials recurses, so types open as well and show
        /// their materials and adjacent elements.
        /// </summary>
        private void objectTypesMaterialsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            Expand(treeGridView1.Nodes, true);
        }
        
        /// <summary>
        /// Collapse All &gt; Object Types collapses only the categories. The types inside keep
        /// their own open or closed state.
        /// </summary>
        private void objectTypesToolStripMenuItem1_Click(object sender, System.EventArgs e)
        {
            Collapse(treeGridView1.Nodes, false);
        }
        
        /// <summary>
        /// Collapse All &gt; Object Types and Materials collapses every level, starting from the
        /// deepest.
        /// </summary>
        private void objectTypesAndMaterialsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            Collapse(treeGridView1.Nodes, true);
        }

        /// <summary>
        /// Children are collapsed before their parent. Without recursion, only the top-level
        /// category nodes are collapsed.
        /// </summary>
        void Collapse(ExpandableGridView.TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (ExpandableGridView.TreeGridNode node in nodes)
            {
                if(recursive && node.HasChildren)
                    Collapse(node.Nodes, true);
                node.Collapse();
            }
        }
        
        /// <summary>
        /// Each parent is expanded before its children. Without recursion, only the categories
        /// open, which shows the types but not their materials or adjacent elements.
        /// </summary>
        void Expand(ExpandableGridView.TreeGridNodeCollection nodes, bool recursive)
        {
            foreach (ExpandableGridView.TreeGridNode node in nodes)
            {
                node.Expand();
                if (recursive && node.HasChildren)
                    Expand(node.Nodes, true);
            }
        }
    }
}
