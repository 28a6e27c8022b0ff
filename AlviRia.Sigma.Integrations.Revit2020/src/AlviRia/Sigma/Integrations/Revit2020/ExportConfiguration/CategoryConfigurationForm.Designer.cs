namespace AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration
{
    partial class CategoryConfigurationForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CategoryConfigurationForm));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.lblGroupByHelp = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.treeGridView1 = new AdvancedDataGridView.TreeGridView();
            this.treeColumn = new AdvancedDataGridView.TreeGridColumn();
            this.descriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.primaryCodeColumn = new AdvancedDataGridView.DataGridViewTextButtonColumn();
            this.exportColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.quantityFieldColumn = new AdvancedDataGridView.DataGridViewTextButtonColumn();
            this.unitColumn = new AdvancedDataGridView.DataGridViewTextButtonColumn();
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
            this.verifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemizeAll = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemizeNone = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemizeAllObjectTypes = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemizeObjectTypeCategories = new System.Windows.Forms.ToolStripMenuItem();
            this.cbExportAll = new System.Windows.Forms.CheckBox();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeGridView1)).BeginInit();
            this.contextMenuTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(749, 545);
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
            this.btnCancel.Location = new System.Drawing.Point(830, 545);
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
            this.pnlTop.Size = new System.Drawing.Size(917, 50);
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
            this.label1.Text = "Specify which elements and materials from the model are exported based on category and type.";
            // 
            // pnlLine
            // 
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLine.Location = new System.Drawing.Point(0, 50);
            this.pnlLine.Margin = new System.Windows.Forms.Padding(0);
            this.pnlLine.Name = "pnlLine";
            this.pnlLine.Size = new System.Drawing.Size(917, 1);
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
            this.descriptionColumn,
            this.primaryCodeColumn,
            this.exportColumn,
            this.quantityFieldColumn,
            this.unitColumn,
            this.itemizeColumn});
            this.treeGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.treeGridView1.ImageList = null;
            this.treeGridView1.Location = new System.Drawing.Point(12, 82);
            this.treeGridView1.MultiSelect = false;
            this.treeGridView1.Name = "treeGridView1";
            this.treeGridView1.RowHeadersVisible = false;
            this.treeGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.treeGridView1.Size = new System.Drawing.Size(893, 457);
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
            this.treeColumn.Width = 250;
            // 
            // descriptionColumn
            // 
            this.descriptionColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.descriptionColumn.HeaderText = "Description";
            this.descriptionColumn.Name = "descriptionColumn";
            this.descriptionColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // primaryCodeColumn
            // 
            this.primaryCodeColumn.HeaderText = "Code/Keynote";
            this.primaryCodeColumn.Name = "primaryCodeColumn";
            this.primaryCodeColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.primaryCodeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.primaryCodeColumn.Width = 150;
            // 
            // exportColumn
            // 
            this.exportColumn.HeaderText = "Export?";
            this.exportColumn.Name = "exportColumn";
            this.exportColumn.Width = 50;
            // 
            // quantityFieldColumn
            // 
            this.quantityFieldColumn.HeaderText = "Quantity field";
            this.quantityFieldColumn.Name = "quantityFieldColumn";
            this.quantityFieldColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.quantityFieldColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.quantityFieldColumn.Width = 125;
            // 
            // unitColumn
            // 
            this.unitColumn.HeaderText = "Unit";
            this.unitColumn.Name = "unitColumn";
            this.unitColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.unitColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.unitColumn.Width = 75;
            // 
            // itemizeColumn
            // 
            this.itemizeColumn.HeaderText = "Itemize?";
            this.itemizeColumn.Name = "itemizeColumn";
            this.itemizeColumn.Width = 50;
            // 
            // txtFilter
            // 
            this.txtFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFilter.Location = new System.Drawing.Point(740, 56);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(139, 21);
            this.txtFilter.TabIndex = 20;
            this.txtFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFilter_KeyDown);
            // 
            // btnFilter
            // 
            this.btnFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFilter.Image = ((System.Drawing.Image)(resources.GetObject("btnFilter.Image")));
            this.btnFilter.Location = new System.Drawing.Point(882, 54);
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
            this.label2.Location = new System.Drawing.Point(699, 59);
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
            this.verifyToolStripMenuItem,
            this.toolStripSeparator3,
            this.menuItemizeAll,
            this.menuItemizeNone});
            this.contextMenuTools.Name = "contextMenuTools";
            this.contextMenuTools.Size = new System.Drawing.Size(137, 126);
            // 
            // menuCollapseAll
            // 
            this.menuCollapseAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.objectTypesToolStripMenuItem1,
            this.objectTypesAndMaterialsToolStripMenuItem});
            this.menuCollapseAll.Name = "menuCollapseAll";
            this.menuCollapseAll.Size = new System.Drawing.Size(136, 22);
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
            this.menuExpandAll.Size = new System.Drawing.Size(136, 22);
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
            this.toolStripSeparator2.Size = new System.Drawing.Size(133, 6);
            // 
            // menuSelectAll
            // 
            this.menuSelectAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuSelectAllObjectTypes,
            this.menuSelectAllObjectTypesAndMaterials,
            this.categoryObjectTypesToolStripMenuItem,
            this.categoryObjectTypesAndMaterialsToolStripMenuItem});
            this.menuSelectAll.Name = "menuSelectAll";
            this.menuSelectAll.Size = new System.Drawing.Size(136, 22);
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
            this.menuDeselectAll.Size = new System.Drawing.Size(136, 22);
            this.menuDeselectAll.Text = "&Deselect All";
            this.menuDeselectAll.Click += new System.EventHandler(this.menuDeselectAll_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(133, 6);
            // 
            // verifyToolStripMenuItem
            // 
            this.verifyToolStripMenuItem.Name = "verifyToolStripMenuItem";
            this.verifyToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.verifyToolStripMenuItem.Text = "&Verify...";
            this.verifyToolStripMenuItem.Click += new System.EventHandler(this.verifyToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(133, 6);
            // 
            // menuItemizeAll
            // 
            this.menuItemizeAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemizeAllObjectTypes,
            this.menuItemizeObjectTypeCategories});
            this.menuItemizeAll.Name = "menuItemizeAll";
            this.menuItemizeAll.Size = new System.Drawing.Size(136, 22);
            this.menuItemizeAll.Text = "&Itemize all";
            // 
            // menuItemizeNone
            // 
            this.menuItemizeNone.Name = "menuItemizeNone";
            this.menuItemizeNone.Size = new System.Drawing.Size(136, 22);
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
            // cbExportAll
            // 
            this.cbExportAll.AutoSize = true;
            this.cbExportAll.Location = new System.Drawing.Point(627, 58);
            this.cbExportAll.Name = "cbExportAll";
            this.cbExportAll.Size = new System.Drawing.Size(72, 17);
            this.cbExportAll.TabIndex = 23;
            this.cbExportAll.Text = "Export All";
            this.cbExportAll.UseVisualStyleBackColor = true;
            this.cbExportAll.CheckedChanged += new System.EventHandler(this.cbExportAll_CheckedChanged);
            // 
            // CategoryConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(917, 580);
            this.Controls.Add(this.cbExportAll);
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

        private AdvancedDataGridView.TreeGridView treeGridView1;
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
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem verifyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem menuCollapseAll;
        private System.Windows.Forms.ToolStripMenuItem menuExpandAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem objectTypesToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem objectTypesAndMaterialsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem objectTypesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem objectTypesMaterialsToolStripMenuItem;
        private System.Windows.Forms.CheckBox cbExportAll;
        private AdvancedDataGridView.TreeGridColumn treeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn descriptionColumn;
        private AdvancedDataGridView.DataGridViewTextButtonColumn primaryCodeColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn exportColumn;
        private AdvancedDataGridView.DataGridViewTextButtonColumn quantityFieldColumn;
        private AdvancedDataGridView.DataGridViewTextButtonColumn unitColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn itemizeColumn;
        private System.Windows.Forms.ToolStripMenuItem categoryObjectTypesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem categoryObjectTypesAndMaterialsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeAll;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeAllObjectTypes;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeObjectTypeCategories;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeNone;
    }
}
