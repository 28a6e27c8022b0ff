namespace AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration
{
    partial class CategoryConfigurationForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle51 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle52 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle53 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle54 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CategoryConfigurationForm));
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            pnlTop = new System.Windows.Forms.Panel();
            lblGroupByHelp = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            treeGridView1 = new ExpandableGridView.TreeGridView();
            treeColumn = new ExpandableGridView.TreeGridColumn();
            descriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            primaryCodeColumn = new ExpandableGridView.DataGridViewTextButtonColumn();
            quantityFieldColumn = new ExpandableGridView.DataGridViewTextButtonColumn();
            unitColumn = new ExpandableGridView.DataGridViewTextButtonColumn();
            exportColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            groupingActiveColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            groupingBtnColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            groupedByColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            pnlLine = new System.Windows.Forms.Panel();
            txtFilter = new System.Windows.Forms.TextBox();
            btnFilter = new System.Windows.Forms.Button();
            label2 = new System.Windows.Forms.Label();
            btnTools = new System.Windows.Forms.Button();
            contextMenuTools = new System.Windows.Forms.ContextMenuStrip(components);
            menuCollapseAll = new System.Windows.Forms.ToolStripMenuItem();
            objectTypesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            objectTypesAndMaterialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            menuExpandAll = new System.Windows.Forms.ToolStripMenuItem();
            objectTypesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            objectTypesMaterialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            menuSelectAll = new System.Windows.Forms.ToolStripMenuItem();
            menuSelectAllObjectTypes = new System.Windows.Forms.ToolStripMenuItem();
            menuSelectAllObjectTypesAndMaterials = new System.Windows.Forms.ToolStripMenuItem();
            categoryObjectTypesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            categoryObjectTypesAndMaterialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            menuDeselectAll = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            verifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            menuItemizeAll = new System.Windows.Forms.ToolStripMenuItem();
            menuItemizeAllObjectTypes = new System.Windows.Forms.ToolStripMenuItem();
            menuItemizeNone = new System.Windows.Forms.ToolStripMenuItem();
            cbExportAll = new System.Windows.Forms.CheckBox();
            hideGroupingText = new System.Windows.Forms.CheckBox();
            pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)treeGridView1).BeginInit();
            contextMenuTools.SuspendLayout();
            SuspendLayout();
            // 
            // btnOK
            // 
            btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnOK.Location = new System.Drawing.Point(816, 526);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.TabIndex = 10;
            btnOK.Text = "&OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(897, 526);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 11;
            btnCancel.Text = "&Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // pnlTop
            // 
            pnlTop.BackColor = System.Drawing.Color.White;
            pnlTop.Controls.Add(lblGroupByHelp);
            pnlTop.Controls.Add(label1);
            pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            pnlTop.Location = new System.Drawing.Point(0, 0);
            pnlTop.Name = "pnlTop";
            pnlTop.Size = new System.Drawing.Size(984, 50);
            pnlTop.TabIndex = 16;
            // 
            // lblGroupByHelp
            // 
            lblGroupByHelp.AutoSize = true;
            lblGroupByHelp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblGroupByHelp.Location = new System.Drawing.Point(12, 6);
            lblGroupByHelp.Margin = new System.Windows.Forms.Padding(3, 7, 3, 0);
            lblGroupByHelp.Name = "lblGroupByHelp";
            lblGroupByHelp.Size = new System.Drawing.Size(208, 13);
            lblGroupByHelp.TabIndex = 10;
            lblGroupByHelp.Text = "Configure which elements to export";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 26);
            label1.Margin = new System.Windows.Forms.Padding(3, 7, 3, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(446, 13);
            label1.TabIndex = 10;
            label1.Text = "Specify which elements and materials you would like to export based on category and type.";
            // 
            // treeGridView1
            // 
            treeGridView1.AllowUserToAddRows = false;
            treeGridView1.AllowUserToDeleteRows = false;
            treeGridView1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            treeGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dataGridViewCellStyle51.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle51.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle51.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle51.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle51.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle51.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle51.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            treeGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle51;
            treeGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            treeGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { treeColumn, descriptionColumn, primaryCodeColumn, quantityFieldColumn, unitColumn, exportColumn, groupingActiveColumn, groupingBtnColumn, groupedByColumn });
            dataGridViewCellStyle52.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle52.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle52.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle52.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle52.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle52.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle52.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            treeGridView1.DefaultCellStyle = dataGridViewCellStyle52;
            treeGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            treeGridView1.ImageList = null;
            treeGridView1.Location = new System.Drawing.Point(12, 90);
            treeGridView1.MultiSelect = false;
            treeGridView1.Name = "treeGridView1";
            treeGridView1.RowHeadersVisible = false;
            treeGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            treeGridView1.ShowCellErrors = false;
            treeGridView1.ShowCellToolTips = false;
            treeGridView1.ShowEditingIcon = false;
            treeGridView1.ShowRowErrors = false;
            treeGridView1.Size = new System.Drawing.Size(960, 423);
            treeGridView1.TabIndex = 0;
            treeGridView1.NodeExpanding += treeGridView1_NodeExpanding;
            treeGridView1.TextButtonClicked += treeGridView1_TextButtonClicked;
            treeGridView1.CellContentClick += treeGridView1_CellContentClick;
            treeGridView1.CellEnter += treeGridView1_CellEnter;
            treeGridView1.KeyDown += treeGridView1_KeyDown;
            // 
            // treeColumn
            // 
            treeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle53.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            treeColumn.DefaultCellStyle = dataGridViewCellStyle53;
            treeColumn.DefaultNodeImage = null;
            treeColumn.FillWeight = 35F;
            treeColumn.HeaderText = "Objects";
            treeColumn.Name = "treeColumn";
            treeColumn.ReadOnly = true;
            treeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // descriptionColumn
            // 
            descriptionColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            descriptionColumn.FillWeight = 15F;
            descriptionColumn.HeaderText = "Description";
            descriptionColumn.Name = "descriptionColumn";
            descriptionColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // primaryCodeColumn
            // 
            primaryCodeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            primaryCodeColumn.FillWeight = 15F;
            primaryCodeColumn.HeaderText = "Code/Keynote";
            primaryCodeColumn.Name = "primaryCodeColumn";
            primaryCodeColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            primaryCodeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // quantityFieldColumn
            // 
            quantityFieldColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            quantityFieldColumn.FillWeight = 15F;
            quantityFieldColumn.HeaderText = "QuantityField";
            quantityFieldColumn.Name = "quantityFieldColumn";
            quantityFieldColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            quantityFieldColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // unitColumn
            // 
            unitColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            unitColumn.FillWeight = 15F;
            unitColumn.HeaderText = "Unit";
            unitColumn.Name = "unitColumn";
            unitColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            unitColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // exportColumn
            // 
            exportColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            exportColumn.FillWeight = 8F;
            exportColumn.HeaderText = "Export";
            exportColumn.Name = "exportColumn";
            exportColumn.Width = 62;
            // 
            // groupingActiveColumn
            // 
            groupingActiveColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            groupingActiveColumn.FillWeight = 5F;
            groupingActiveColumn.HeaderText = "Group";
            groupingActiveColumn.Name = "groupingActiveColumn";
            groupingActiveColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            groupingActiveColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            groupingActiveColumn.Width = 60;
            // 
            // groupingBtnColumn
            // 
            groupingBtnColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle54.Padding = new System.Windows.Forms.Padding(10, 2, 10, 2);
            groupingBtnColumn.DefaultCellStyle = dataGridViewCellStyle54;
            groupingBtnColumn.FillWeight = 5F;
            groupingBtnColumn.HeaderText = "";
            groupingBtnColumn.Name = "groupingBtnColumn";
            groupingBtnColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            groupingBtnColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            groupingBtnColumn.Width = 61;
            // 
            // groupedByColumn
            // 
            groupedByColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            groupedByColumn.FillWeight = 20F;
            groupedByColumn.HeaderText = "Grouped by";
            groupedByColumn.Name = "groupedByColumn";
            groupedByColumn.ReadOnly = true;
            groupedByColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // pnlLine
            // 
            pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            pnlLine.Dock = System.Windows.Forms.DockStyle.Top;
            pnlLine.Location = new System.Drawing.Point(0, 50);
            pnlLine.Margin = new System.Windows.Forms.Padding(0);
            pnlLine.Name = "pnlLine";
            pnlLine.Size = new System.Drawing.Size(984, 1);
            pnlLine.TabIndex = 17;
            // 
            // txtFilter
            // 
            txtFilter.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            txtFilter.Location = new System.Drawing.Point(807, 56);
            txtFilter.Name = "txtFilter";
            txtFilter.Size = new System.Drawing.Size(139, 21);
            txtFilter.TabIndex = 20;
            txtFilter.KeyDown += txtFilter_KeyDown;
            // 
            // btnFilter
            // 
            btnFilter.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnFilter.Image = (System.Drawing.Image)resources.GetObject("btnFilter.Image");
            btnFilter.Location = new System.Drawing.Point(949, 54);
            btnFilter.Name = "btnFilter";
            btnFilter.Size = new System.Drawing.Size(23, 23);
            btnFilter.TabIndex = 21;
            btnFilter.UseVisualStyleBackColor = true;
            btnFilter.Click += btnFilter_Click;
            // 
            // label2
            // 
            label2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(742, 59);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(35, 13);
            label2.TabIndex = 19;
            label2.Text = "&Filter:";
            // 
            // btnTools
            // 
            btnTools.Image = (System.Drawing.Image)resources.GetObject("btnTools.Image");
            btnTools.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            btnTools.Location = new System.Drawing.Point(12, 54);
            btnTools.Name = "btnTools";
            btnTools.Size = new System.Drawing.Size(100, 30);
            btnTools.TabIndex = 22;
            btnTools.Text = "&Tools...";
            btnTools.UseVisualStyleBackColor = true;
            btnTools.Click += btnTools_Click;
            // 
            // contextMenuTools
            // 
            contextMenuTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { menuCollapseAll, menuExpandAll, toolStripSeparator2, menuSelectAll, menuDeselectAll, toolStripSeparator1, verifyToolStripMenuItem, toolStripSeparator3, menuItemizeAll, menuItemizeNone });
            contextMenuTools.Name = "contextMenuTools";
            contextMenuTools.Size = new System.Drawing.Size(138, 176);
            // 
            // menuCollapseAll
            // 
            menuCollapseAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { objectTypesToolStripMenuItem1, objectTypesAndMaterialsToolStripMenuItem });
            menuCollapseAll.Name = "menuCollapseAll";
            menuCollapseAll.Size = new System.Drawing.Size(137, 22);
            menuCollapseAll.Text = "&Collapse All";
            // 
            // objectTypesToolStripMenuItem1
            // 
            objectTypesToolStripMenuItem1.Name = "objectTypesToolStripMenuItem1";
            objectTypesToolStripMenuItem1.Size = new System.Drawing.Size(215, 22);
            objectTypesToolStripMenuItem1.Text = "&Object Types";
            objectTypesToolStripMenuItem1.Click += objectTypesToolStripMenuItem1_Click;
            // 
            // objectTypesAndMaterialsToolStripMenuItem
            // 
            objectTypesAndMaterialsToolStripMenuItem.Name = "objectTypesAndMaterialsToolStripMenuItem";
            objectTypesAndMaterialsToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            objectTypesAndMaterialsToolStripMenuItem.Text = "Object Types and &Materials";
            objectTypesAndMaterialsToolStripMenuItem.Click += objectTypesAndMaterialsToolStripMenuItem_Click;
            // 
            // menuExpandAll
            // 
            menuExpandAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { objectTypesToolStripMenuItem, objectTypesMaterialsToolStripMenuItem });
            menuExpandAll.Name = "menuExpandAll";
            menuExpandAll.Size = new System.Drawing.Size(137, 22);
            menuExpandAll.Text = "&Expand All";
            // 
            // objectTypesToolStripMenuItem
            // 
            objectTypesToolStripMenuItem.Name = "objectTypesToolStripMenuItem";
            objectTypesToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            objectTypesToolStripMenuItem.Text = "&Object Types";
            objectTypesToolStripMenuItem.Click += objectTypesToolStripMenuItem_Click;
            // 
            // objectTypesMaterialsToolStripMenuItem
            // 
            objectTypesMaterialsToolStripMenuItem.Name = "objectTypesMaterialsToolStripMenuItem";
            objectTypesMaterialsToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            objectTypesMaterialsToolStripMenuItem.Text = "Object Types and &Materials";
            objectTypesMaterialsToolStripMenuItem.Click += objectTypesMaterialsToolStripMenuItem_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(134, 6);
            // 
            // menuSelectAll
            // 
            menuSelectAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { menuSelectAllObjectTypes, menuSelectAllObjectTypesAndMaterials, categoryObjectTypesToolStripMenuItem, categoryObjectTypesAndMaterialsToolStripMenuItem });
            menuSelectAll.Name = "menuSelectAll";
            menuSelectAll.Size = new System.Drawing.Size(137, 22);
            menuSelectAll.Text = "&Select All";
            // 
            // menuSelectAllObjectTypes
            // 
            menuSelectAllObjectTypes.Name = "menuSelectAllObjectTypes";
            menuSelectAllObjectTypes.Size = new System.Drawing.Size(266, 22);
            menuSelectAllObjectTypes.Text = "&Object Types";
            menuSelectAllObjectTypes.Click += menuSelectAllObjectTypes_Click;
            // 
            // menuSelectAllObjectTypesAndMaterials
            // 
            menuSelectAllObjectTypesAndMaterials.Name = "menuSelectAllObjectTypesAndMaterials";
            menuSelectAllObjectTypesAndMaterials.Size = new System.Drawing.Size(266, 22);
            menuSelectAllObjectTypesAndMaterials.Text = "Object Types and &Materials";
            menuSelectAllObjectTypesAndMaterials.Click += menuSelectAllObjectTypesAndMaterials_Click;
            // 
            // categoryObjectTypesToolStripMenuItem
            // 
            categoryObjectTypesToolStripMenuItem.Name = "categoryObjectTypesToolStripMenuItem";
            categoryObjectTypesToolStripMenuItem.Size = new System.Drawing.Size(266, 22);
            categoryObjectTypesToolStripMenuItem.Text = "&Category Object Types";
            categoryObjectTypesToolStripMenuItem.Click += categoryObjectTypesToolStripMenuItem_Click;
            // 
            // categoryObjectTypesAndMaterialsToolStripMenuItem
            // 
            categoryObjectTypesAndMaterialsToolStripMenuItem.Name = "categoryObjectTypesAndMaterialsToolStripMenuItem";
            categoryObjectTypesAndMaterialsToolStripMenuItem.Size = new System.Drawing.Size(266, 22);
            categoryObjectTypesAndMaterialsToolStripMenuItem.Text = "Category Object Types and M&aterials";
            categoryObjectTypesAndMaterialsToolStripMenuItem.Click += categoryObjectTypesAndMaterialsToolStripMenuItem_Click;
            // 
            // menuDeselectAll
            // 
            menuDeselectAll.Name = "menuDeselectAll";
            menuDeselectAll.Size = new System.Drawing.Size(137, 22);
            menuDeselectAll.Text = "&Deselect All";
            menuDeselectAll.Click += menuDeselectAll_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(134, 6);
            // 
            // verifyToolStripMenuItem
            // 
            verifyToolStripMenuItem.Name = "verifyToolStripMenuItem";
            verifyToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            verifyToolStripMenuItem.Text = "&Verify...";
            verifyToolStripMenuItem.Click += verifyToolStripMenuItem_Click;
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(134, 6);
            // 
            // menuItemizeAll
            // 
            menuItemizeAll.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { menuItemizeAllObjectTypes });
            menuItemizeAll.Name = "menuItemizeAll";
            menuItemizeAll.Size = new System.Drawing.Size(137, 22);
            menuItemizeAll.Text = "&Group all";
            // 
            // menuItemizeAllObjectTypes
            // 
            menuItemizeAllObjectTypes.Name = "menuItemizeAllObjectTypes";
            menuItemizeAllObjectTypes.Size = new System.Drawing.Size(141, 22);
            menuItemizeAllObjectTypes.Text = "&Object Types";
            menuItemizeAllObjectTypes.Click += menuGroupAllOnObjectTypeName_Click;
            // 
            // menuItemizeNone
            // 
            menuItemizeNone.Name = "menuItemizeNone";
            menuItemizeNone.Size = new System.Drawing.Size(137, 22);
            menuItemizeNone.Text = "Group &none";
            menuItemizeNone.Click += menuGroupNone_Click;
            // 
            // cbExportAll
            // 
            cbExportAll.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            cbExportAll.AutoSize = true;
            cbExportAll.Location = new System.Drawing.Point(648, 60);
            cbExportAll.Name = "cbExportAll";
            cbExportAll.Size = new System.Drawing.Size(72, 17);
            cbExportAll.TabIndex = 23;
            cbExportAll.Text = "Export All";
            cbExportAll.UseVisualStyleBackColor = true;
            cbExportAll.CheckedChanged += cbExportAll_CheckedChanged;
            // 
            // hideGroupingText
            // 
            hideGroupingText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            hideGroupingText.AutoSize = true;
            hideGroupingText.Location = new System.Drawing.Point(524, 60);
            hideGroupingText.Name = "hideGroupingText";
            hideGroupingText.Size = new System.Drawing.Size(118, 17);
            hideGroupingText.TabIndex = 24;
            hideGroupingText.Text = "Hide Grouping Text";
            hideGroupingText.UseVisualStyleBackColor = true;
            hideGroupingText.CheckedChanged += hideGroupingText_CheckedChanged;
            // 
            // CategoryConfigurationForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(984, 561);
            Controls.Add(hideGroupingText);
            Controls.Add(treeGridView1);
            Controls.Add(cbExportAll);
            Controls.Add(btnTools);
            Controls.Add(label2);
            Controls.Add(btnFilter);
            Controls.Add(txtFilter);
            Controls.Add(pnlLine);
            Controls.Add(pnlTop);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "CategoryConfigurationForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Exported elements";
            pnlTop.ResumeLayout(false);
            pnlTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)treeGridView1).EndInit();
            contextMenuTools.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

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
        private System.Windows.Forms.ToolStripMenuItem categoryObjectTypesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem categoryObjectTypesAndMaterialsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeAll;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeAllObjectTypes;
        private System.Windows.Forms.ToolStripMenuItem menuItemizeNone;
        private ExpandableGridView.TreeGridColumn treeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn descriptionColumn;
        private ExpandableGridView.DataGridViewTextButtonColumn primaryCodeColumn;
        private ExpandableGridView.DataGridViewTextButtonColumn quantityFieldColumn;
        private ExpandableGridView.DataGridViewTextButtonColumn unitColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn exportColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn groupingActiveColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn groupingBtnColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn groupedByColumn;
        private System.Windows.Forms.CheckBox hideGroupingText;
    }
}
