/*
 * Lets the user edit pairs of Sigma field and Revit parameter in a grid, and on OK rebuilds the
 * configuration's CustomFieldMappings from rows where both values are non-blank after trimming.
 * Row validation refuses to let focus leave a row while any Sigma field or Revit parameter value
 * repeats among filled rows, and RowValidated clears the error marks once a row passes. Combo box
 * editors become editable when shown, and typed text not yet listed is added to the editor and its
 * column.
 */
#pragma warning disable 1591

using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties
{

    public partial class ParameterMappingsForm : Form
    {
        readonly ExportConfiguration.ExportConfiguration _config;

        public ParameterMappingsForm(ExportConfiguration.ExportConfiguration config)
        {
            InitializeComponent();

            // The configuration is held here and changed only when OK is clicked.
            _config = config ?? throw new ArgumentNullException("config cannot be null for ExportParameters");

            dgExportParameters.Rows.Clear();
            dgExportParameters.EditingControlShowing += HandleEditShowing;
        }

        private void HandleEditShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (!(e.Control is ComboBox cbo)) return;

            cbo.DropDownStyle = ComboBoxStyle.DropDown;
            // Removing before adding keeps one handler even when the grid reuses the same editing
            // control for later cells.
            cbo.Validating -= HandleComboBoxValidating;
            cbo.Validating += HandleComboBoxValidating;
        }

        private void HandleComboBoxValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!(sender is DataGridViewComboBoxEditingControl cbo)) return;

            //do not add blank values.
            if (cbo.Text != String.Empty && !cbo.Items.Contains(cbo.Text))
            {
                //Add new item dynamically.
                var col = dgExportParameters.Columns[dgExportParameters.CurrentCell.ColumnIndex] as DataGridViewComboBoxColumn;
                // The text also goes into the column's items, because a combo box cell's value
                // must appear in its column list before it can be committed.
                cbo.Items.Add(cbo.Text);
                col.Items.Add(cbo.Text);
                dgExportParameters.CurrentCell.Value = cbo.Text;
            }
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            // Clearing first means the mappings reflect only the rows in the grid now.
            _config.CustomFieldMappings.Clear();

            foreach (DataGridViewRow row in dgExportParameters.Rows)
            {
                // A cell holding " Mark " yields "Mark"; a null cell yields an empty string, so
                // that row is skipped.
                var revitParameterValue = row.Cells["RevitParameterColumn"].Value != null ? row.Cells["RevitParameterColumn"].Value.ToString().Trim() : string.Empty;
                var sigmaFieldValue = row.Cells["SigmaFieldColumn"].Value != null ? row.Cells["SigmaFieldColumn"].Value.ToString().Trim() : string.Empty;

                if (!string.IsNullOrEmpty(revitParameterValue) && !string.IsNullOrEmpty(sigmaFieldValue))
                {
                    _config.CustomFieldMappings.Add(sigmaFieldValue, revitParameterValue);
                }
            }

            // Setting DialogResult closes the modal form and reports OK to the caller.
            DialogResult = DialogResult.OK;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void DgExportParameters_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
        {
            List<string> sigmaFieldValues = new List<string>();
            List<string> revitParameterValues = new List<string>();

            // With rows (A, X) then (A, Y), the second row finds A already listed, so the current
            // row's Sigma cell is marked and cancelling keeps focus on that row.
            foreach (DataGridViewRow row in dgExportParameters.Rows)
            {
                var revitParameterValue = row.Cells["RevitParameterColumn"].Value != null ? row.Cells["RevitParameterColumn"].Value.ToString().Trim() : string.Empty;
                var sigmaFieldValue = row.Cells["SigmaFieldColumn"].Value != null ? row.Cells["SigmaFieldColumn"].Value.ToString().Trim() : string.Empty;

                if (!string.IsNullOrEmpty(revitParameterValue) && !string.IsNullOrEmpty(sigmaFieldValue))
                {
                    if (sigmaFieldValues.Contains(sigmaFieldValue))
                    {
                        dgExportParameters.Rows[e.RowIndex].Cells["SigmaFieldColumn"].ErrorText = "Duplicate";
                        e.Cancel = true;
                    }

                    if (revitParameterValues.Contains(revitParameterValue))
                    {
                        dgExportParameters.Rows[e.RowIndex].Cells["RevitParameterColumn"].ErrorText = "Duplicate";
                        e.Cancel = true;
                    }

                    sigmaFieldValues.Add(sigmaFieldValue);
                    revitParameterValues.Add(revitParameterValue);
                }
            }
        }

        /// <summary>
        /// Runs only after a row passes validation, so earlier Duplicate marks are removed.
        /// </summary>
        private void DgExportParameters_RowValidated(object sender, DataGridViewCellEventArgs e)
        {
            dgExportParameters.Rows[e.RowIndex].Cells["RevitParameterColumn"].ErrorText = "";
            dgExportParameters.Rows[e.RowIndex].Cells["SigmaFieldColumn"].ErrorText = "";
        }
    }
}
#pragma warning restore 1591
