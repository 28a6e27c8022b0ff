namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    partial class ExportParametersForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            groupBox1 = new System.Windows.Forms.GroupBox();
            dgExportParameters = new System.Windows.Forms.DataGridView();
            RevitParameterColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            SigmaCFColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgExportParameters).BeginInit();
            SuspendLayout();
            // 
            // btnOK
            // 
            btnOK.Location = new System.Drawing.Point(262, 354);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += BtnOK_Click;
            // 
            // btnCancel
            // 
            btnCancel.Location = new System.Drawing.Point(343, 354);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(dgExportParameters);
            groupBox1.Location = new System.Drawing.Point(13, 31);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(405, 317);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            groupBox1.Text = "Export Parameters";
            // 
            // dgExportParameters
            // 
            dgExportParameters.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            dgExportParameters.BackgroundColor = System.Drawing.SystemColors.Window;
            dgExportParameters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgExportParameters.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { RevitParameterColumn, SigmaCFColumn });
            dgExportParameters.Location = new System.Drawing.Point(6, 19);
            dgExportParameters.Name = "dgExportParameters";
            dgExportParameters.RowHeadersWidth = 10;
            dgExportParameters.RowTemplate.DefaultCellStyle.NullValue = null;
            dgExportParameters.Size = new System.Drawing.Size(392, 292);
            dgExportParameters.TabIndex = 12;
            dgExportParameters.RowValidated += DgExportParameters_RowValidated;
            dgExportParameters.RowValidating += DgExportParameters_RowValidating;
            // 
            // RevitParameterColumn
            // 
            RevitParameterColumn.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            RevitParameterColumn.HeaderText = "Revit parameter";
            RevitParameterColumn.Name = "RevitParameterColumn";
            RevitParameterColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            RevitParameterColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            RevitParameterColumn.Width = 180;
            // 
            // SigmaCFColumn
            // 
            SigmaCFColumn.HeaderText = "Sigma custom field";
            SigmaCFColumn.Name = "SigmaCFColumn";
            SigmaCFColumn.Width = 180;
            // 
            // ExportParametersForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(432, 389);
            Controls.Add(groupBox1);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ExportParametersForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "ExportParametersForm";
            groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dgExportParameters).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGridView dgExportParameters;
        private System.Windows.Forms.DataGridViewComboBoxColumn RevitParameterColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn SigmaCFColumn;
    }
}
