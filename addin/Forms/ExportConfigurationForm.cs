/*
 * Edits an ExportConfiguration in a dialog. The file name, the two check boxes and the two cost
 * reference parameters reach the configuration only when UpdateConfigurationFromForm is called.
 * The Categories button, however, writes its results into the same configuration, and into the
 * model's types, as soon as its own dialog is accepted. Cancelling this form therefore does not
 * undo those changes.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// The advanced export settings: the Sigma file, the options of the export and the cost
    /// reference parameters, the category configuration (CategoryConfigurationForm) and the
    /// parameters exported as custom fields (ExportParametersForm).
    /// </summary>
    public class ExportConfigurationForm : Form
    {
        private readonly ExportConfiguration.ExportConfiguration _config;
        private readonly IExportConfigurationData _exportConfigurationData;
        private readonly TextBox _sigmaFileName = new TextBox { Width = 400 };
        private readonly CheckBox _openInSigma = new CheckBox { Text = "Open in Sigma after export", AutoSize = true };
        private readonly CheckBox _exportDwf = new CheckBox { Text = "Export view as DWFx", AutoSize = true };
        private readonly ComboBox _objectTypeParameter = new ComboBox { Width = 300 };
        private readonly ComboBox _elementParameter = new ComboBox { Width = 300 };

        public ExportConfigurationForm(ExportConfiguration.ExportConfiguration config, string projectPathName, List<string> availableUnits,
            List<string> projectParameters, IExportConfigurationData exportConfigurationData)
        {
            _config = config;
            _exportConfigurationData = exportConfigurationData;
            Text = $"Export settings - {System.IO.Path.GetFileName(projectPathName)}";
            Width = 560;
            Height = 330;

            _sigmaFileName.Text = config.SigmaFileName;
            _openInSigma.Checked = config.OpenInSigmaAfterExport;
            _exportDwf.Checked = config.ExportDWF;
            // A null list gives empty drop-downs; each parameter is offered in both boxes.
            foreach (string parameter in projectParameters ?? new List<string>())
            {
                _objectTypeParameter.Items.Add(parameter);
                _elementParameter.Items.Add(parameter);
            }
            // The text is set directly, so a value missing from the list is still shown and kept.
            _objectTypeParameter.Text = config.ObjectTypeCostReferenceParameter.ToString();
            _elementParameter.Text = config.ElementCostReferenceParameter.ToString();

            // As in the wizard: the categories of the model first, and the codes chosen written back to its types.
            var categories = new Button { Text = "Categories...", AutoSize = true };
            categories.Click += (s, e) =>
            {
                // The model's categories are put into the configuration before the dialog opens,
                // so the dialog lists the current ones. This step runs even if the dialog is then
                // cancelled.
                _exportConfigurationData.PopulateCategoriesFromModel(_config, false);
                using (var form = new CategoryConfigurationForm(_config, _exportConfigurationData))
                {
                    // On Cancel, this handler writes nothing back to the configuration or the
                    // model.
                    if (form.ShowDialog(this) != DialogResult.OK) return;
                    form.UpdateConfigurationFromForm(_config);
                    // This must follow UpdateConfigurationFromForm, because it works from _config,
                    // which holds the dialog's choices only after that call.
                    _exportConfigurationData.UpdateModelElements(_config);
                }
            };
            var parameters = new Button { Text = "Parameters...", AutoSize = true };
            parameters.Click += (s, e) =>
            {
                // The result of this dialog is not checked here.
                using (var form = new ExportParametersForm(_config)) form.ShowDialog(this);
            };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            layout.Controls.AddRange(new Control[]
            {
                new Label { Text = "Sigma file", AutoSize = true }, _sigmaFileName, _openInSigma, _exportDwf,
                new Label { Text = "Object type cost reference parameter", AutoSize = true }, _objectTypeParameter,
                new Label { Text = "Element cost reference parameter", AutoSize = true }, _elementParameter,
                categories, parameters, ok, cancel
            });
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Writes the values of the form into the configuration.</summary>
        public void UpdateConfigurationFromForm()
        {
            // Nothing is validated; an empty box gives an empty file name.
            _config.SigmaFileName = _sigmaFileName.Text;
            _config.OpenInSigmaAfterExport = _openInSigma.Checked;
            _config.ExportDWF = _exportDwf.Checked;
            // The texts are parsed back into the parameter objects with FromString, the
            // counterpart of the ToString used in the constructor.
            _config.ObjectTypeCostReferenceParameter.FromString(_objectTypeParameter.Text);
            _config.ElementCostReferenceParameter.FromString(_elementParameter.Text);
        }
    }
}
