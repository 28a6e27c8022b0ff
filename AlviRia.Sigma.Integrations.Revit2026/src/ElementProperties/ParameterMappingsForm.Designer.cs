using System.ComponentModel;
using System.Windows.Forms;
#pragma warning disable 1591

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties
{
    public partial class ParameterMappingsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private Button btnOK;
        private Button btnCancel;
        private GroupBox groupBox1;
        private DataGridView dgExportParameters;
        private DataGridViewTextBoxColumn SigmaFieldColumn;
        private DataGridViewTextBoxColumn RevitParameterColumn;

        private void InitializeComponent()
        {
            btnOK = new Button();
            btnCancel = new Button();
            groupBox1 = new GroupBox();
            dgExportParameters = new DataGridView();
            SigmaFieldColumn = new DataGridViewTextBoxColumn();
            RevitParameterColumn = new DataGridViewTextBoxColumn();
            groupBox1.SuspendLayout();
            ((ISupportInitialize)dgExportParameters).BeginInit();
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
            btnOK.Click += new System.EventHandler(BtnOK_Click);
            // 
            // btnCancel
            // 
            btnCancel.Location = new System.Drawing.Point(343, 354);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(BtnCancel_Click);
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
            dgExportParameters.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgExportParameters.Columns.AddRange(new DataGridViewColumn[] { SigmaFieldColumn, RevitParameterColumn });
            dgExportParameters.Location = new System.Drawing.Point(6, 19);
            dgExportParameters.Name = "dgExportParameters";
            dgExportParameters.RowHeadersWidth = 10;
            dgExportParameters.RowTemplate.DefaultCellStyle.NullValue = null;
            dgExportParameters.Size = new System.Drawing.Size(392, 292);
            dgExportParameters.TabIndex = 12;
            dgExportParameters.RowValidated += new DataGridViewCellEventHandler(DgExportParameters_RowValidated);
            dgExportParameters.RowValidating += new DataGridViewCellCancelEventHandler(DgExportParameters_RowValidating);
            // 
            // SigmaFieldColumn
            // 
            SigmaFieldColumn.HeaderText = "Sigma field";
            SigmaFieldColumn.Name = "SigmaFieldColumn";
            SigmaFieldColumn.Resizable = DataGridViewTriState.True;
            SigmaFieldColumn.Width = 180;
            // 
            // RevitParameterColumn
            // 
            RevitParameterColumn.HeaderText = "Revit parameter";
            RevitParameterColumn.Name = "RevitParameterColumn";
            RevitParameterColumn.Width = 180;
            // 
            // ParameterMappingsForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(432, 389);
            Controls.Add(groupBox1);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Name = "ParameterMappingsForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "ExportParametersForm";
            groupBox1.ResumeLayout(false);
            ((ISupportInitialize)dgExportParameters).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
