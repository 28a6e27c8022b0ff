/*
 * A modal dialog that edits the pairs in an ExportConfiguration's CustomFieldMappings, with each
 * key a custom field name and each value a project parameter name. The constructor fills the combo
 * column with the project parameters and loads one row per existing pair. While a combo cell is
 * edited, typed names are accepted and added to the column's list. Row validation marks repeated
 * names, and OK rebuilds the mappings from the grid before closing with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    public partial class ExportParametersForm : Form
    {
        private readonly ExportConfiguration _config;

        public ExportParametersForm(ExportConfiguration config)
        {
            InitializeComponent();

            _config = config ?? throw new ArgumentNullException("config cannot be null for ExportParameters");

            dgExportParameters.Rows.Clear();

            RevitParameterColumn.Items.Clear();
            RevitParameterColumn.ReadOnly = false;

            if (RevitUtilities.AllProjectParameters != null)
            {
                foreach (var projectParam in RevitUtilities.AllProjectParameters)
                {
                    RevitParameterColumn.Items.Add(projectParam);
                }
            }

            if (_config.CustomFieldMappings != null)
            {
                foreach (var keyValuePair in _config.CustomFieldMappings)
                {
                    // A mapped value that is not among the project parameters is added to the
                    // list, because a combo cell whose value is missing from Items raises a
                    // DataError when it is drawn.
                    if (!RevitParameterColumn.Items.Contains(keyValuePair.Value))
                    {
                        RevitParameterColumn.Items.Add(keyValuePair.Value);
                    }

                    // Cell order follows the column order, so the value (parameter) goes first and
                    // the key (custom field) second.
                    dgExportParameters.Rows.Add(keyValuePair.Value, keyValuePair.Key);
                }
            }

            dgExportParameters.EditingControlShowing += HandleEditShowing;
        }

        private void HandleEditShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control is not ComboBox comboBox)
            {
                return;
            }

            // The default combo editing control is a DropDownList, which allows only listed items;
            // DropDown lets the user type any name.
            comboBox.DropDownStyle = ComboBoxStyle.DropDown;

            // The grid reuses its editing control across edits, so the handler is removed before
            // it is added to keep it attached once.
            comboBox.Validating -= HandleComboBoxValidating;
            comboBox.Validating += HandleComboBoxValidating;
        }

        private void HandleComboBoxValidating(object sender, CancelEventArgs e)
        {
            var comboBox = sender as DataGridViewComboBoxEditingControl;
            if (comboBox is null)
            {
                return;
            }

            // Only text that is non-empty and not yet listed is added, to both the editing control
            // and the column, so the new cell value is valid for every row's combo.
            if (comboBox.Text != string.Empty && !comboBox.Items.Contains(comboBox.Text))
            {
                var column = dgExportParameters.Columns[dgExportParameters.CurrentCell.ColumnIndex] as DataGridViewComboBoxColumn;

                comboBox.Items.Add(comboBox.Text);
                column.Items.Add(comboBox.Text);

                dgExportParameters.CurrentCell.Value = comboBox.Text;
            }
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            // The mappings are rebuilt from scratch, so any row whose trimmed parameter or custom
            // field is blank is dropped, including the empty new-row line.
            _config.CustomFieldMappings.Clear();

            foreach (DataGridViewRow row in dgExportParameters.Rows)
            {
                var revitParam = row.Cells[nameof(RevitParameterColumn)].Value != null
                    ? row.Cells[nameof(RevitParameterColumn)].Value.ToString().Trim()
                    : string.Empty;

                var sigmaCF = row.Cells[nameof(SigmaCFColumn)].Value != null
                    ? row.Cells[nameof(SigmaCFColumn)].Value.ToString().Trim()
                    : string.Empty;

                if (!string.IsNullOrEmpty(revitParam) && !string.IsNullOrEmpty(sigmaCF))
                {
                    _config.CustomFieldMappings.Add(sigmaCF, revitParam);
                }
            }

            DialogResult = DialogResult.OK;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Rows are scanned in order, and a pair counts only if both trimmed cells are non-empty.
        /// With rows (P1, CF1) and (P2, CF1), the second row finds CF1 already collected. The
        /// "Duplicate" mark always goes on the row being validated, whichever row repeats the name,
        /// and cancelling keeps the focus on that row.
        /// </summary>
        private void DgExportParameters_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
        {
            var sigmaCFs = new List<string>();
            var revitParams = new List<string>();

            foreach (DataGridViewRow row in dgExportParameters.Rows)
            {
                var revitParam = row.Cells[nameof(RevitParameterColumn)].Value != null
                    ? row.Cells[nameof(RevitParameterColumn)].Value.ToString().Trim()
                    : string.Empty;

                var sigmaCF = row.Cells[nameof(SigmaCFColumn)].Value != null
                    ? row.Cells[nameof(SigmaCFColumn)].Value.ToString().Trim()
                    : string.Empty;

                if (!string.IsNullOrEmpty(revitParam) && !string.IsNullOrEmpty(sigmaCF))
                {
                    if (sigmaCFs.Contains(sigmaCF))
                    {
                        dgExportParameters.Rows[e.RowIndex].Cells["SigmaCFColumn"].ErrorText = "Duplicate";
                        e.Cancel = true;
                    }

                    if (revitParams.Contains(revitParam))
                    {
                        dgExportParameters.Rows[e.RowIndex].Cells["RevitParameterColumn"].ErrorText = "Duplicate";
                        e.Cancel = true;
                    }

                    sigmaCFs.Add(sigmaCF);
                    revitParams.Add(revitParam);
                }
            }
        }

        /// <summary>
        /// This runs only after validation has passed, so it clears marks left by an earlier
        /// cancelled attempt.
        /// </summary>
        private void DgExportParameters_RowValidated(object sender, DataGridViewCellEventArgs e)
        {
            dgExportParameters.Rows[e.RowIndex].Cells["RevitParameterColumn"].ErrorText = "";
            dgExportParameters.Rows[e.RowIndex].Cells["SigmaCFColumn"].ErrorText = "";
        }
    }
}
