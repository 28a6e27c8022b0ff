/*
 * Shows the import options of an ExportConfiguration in a dialog and writes them back only on
 * request. The constructor copies each setting into a control, fills the standard deviation list
 * from RevitUtilities.AllProjectParameters and fills the grid with one row per import mapping. OK
 * and Cancel only close the form, so nothing reaches the configuration until the caller invokes
 * UpdateConfigurationFromForm.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// The options of "Update from 5D model": the Sigma file to read and which values to write into
    /// the model (cost, description, standard deviation into the parameter chosen, the Sigma fields
    /// into the parameters they are mapped to).
    /// </summary>
    public class ImportConfigurationForm : Form
    {
        /// <summary>
        /// Held by reference and changed in place by UpdateConfigurationFromForm, so the caller
        /// sees the changes through its own reference.
        /// </summary>
        private readonly ExportConfiguration.ExportConfiguration _config;
        private readonly TextBox _sigmaFileName = new TextBox { Width = 400 };
        private readonly CheckBox _cost = new CheckBox { Text = "Update cost", AutoSize = true };
        private readonly CheckBox _description = new CheckBox { Text = "Update description", AutoSize = true };
        private readonly CheckBox _standardDeviation = new CheckBox { Text = "Update standard deviation", AutoSize = true };
        private readonly CheckBox _sigmaFields = new CheckBox { Text = "Update Sigma fields", AutoSize = true };
        /// <summary>
        /// The default editable drop-down also accepts a typed name that is not in the list; Text
        /// is what gets saved.
        /// </summary>
        private readonly ComboBox _standardDeviationParameter = new ComboBox { Width = 300 };
        private readonly DataGridView _mappings = new DataGridView { Width = 420, Height = 150, ColumnCount = 2 };

        public ImportConfigurationForm(ExportConfiguration.ExportConfiguration config, ExternalCommandData commandData)
        {
            _config = config;
            Text = "Update from 5D model";
            Width = 460;
            Height = 520;
            _sigmaFileName.Text = config.SigmaFileName;
            _cost.Checked = config.UpdateCostPrice;
            _description.Checked = config.UpdateDescription;
            _standardDeviation.Checked = config.UpdateStandardDeviation;
            _sigmaFields.Checked = config.UpdateSigmaFields;
            // Offers the names last read by RevitUtilities.RetrieveProjectParameters (sorted,
            // ignoring case), so that should have run for the active document first.
            _standardDeviationParameter.Items.AddRange(RevitUtilities.AllProjectParameters.ToArray());
            // Text rather than SelectedItem, so a saved name missing from the list still shows;
            // null becomes an empty box.
            _standardDeviationParameter.Text = config.StandardDeviationParameter ?? "";
            _mappings.Columns[0].HeaderText = "Sigma field";
            _mappings.Columns[1].HeaderText = "Revit parameter";
            // A null mapping table gives an empty grid; each key/value pair becomes one row.
            foreach (var mapping in config.ImportMappings ?? new Dictionary<string, string>()) _mappings.Rows.Add(mapping.Key, mapping.Value);

            var browse = new Button { Text = "...", AutoSize = true };
            browse.Click += (s, e) =>
            {
                // Starts at the current file name; the box changes only when the user confirms
                // with OK, and the dialog is disposed afterwards.
                using (var dialog = new OpenFileDialog { Filter = "Sigma files (*.sig)|*.sig", FileName = _sigmaFileName.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) _sigmaFileName.Text = dialog.FileName;
                }
            };
            // A button with a DialogResult closes the modal form with that result without any
            // click handler.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            layout.Controls.AddRange(new Control[]
            {
                new Label { Text = "Sigma file", AutoSize = true }, _sigmaFileName, browse,
                _cost, _description, _standardDeviation, _standardDeviationParameter, _sigmaFields, _mappings, ok, cancel
            });
            Controls.Add(layout);
            // Enter triggers OK and Escape triggers Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Writes the values of the form into the configuration.</summary>
        public void UpdateConfigurationFromForm()
        {
            _config.SigmaFileName = _sigmaFileName.Text;
            _config.UpdateCostPrice = _cost.Checked;
            _config.UpdateDescription = _description.Checked;
            _config.UpdateStandardDeviation = _standardDeviation.Checked;
            _config.UpdateSigmaFields = _sigmaFields.Checked;
            _config.StandardDeviationParameter = _standardDeviationParameter.Text;
            // A new dictionary replaces the old one, so mappings deleted from the grid disappear
            // from the configuration.
            _config.ImportMappings = new Dictionary<string, string>();
            foreach (DataGridViewRow row in _mappings.Rows)
            {
                // Cells that were never edited hold null, which stays null here; other values are
                // trimmed.
                string field = row.Cells[0].Value?.ToString().Trim(), parameter = row.Cells[1].Value?.ToString().Trim();
                // Rows missing either side are skipped. A field entered twice keeps the lower
                // row's parameter: rows ("Code", "A") and ("Code", "B") save Code → B.
                if (!string.IsNullOrEmpty(field) && !string.IsNullOrEmpty(parameter)) _config.ImportMappings[field] = parameter;
            }
        }
    }
}
