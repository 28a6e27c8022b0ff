/*
 * Lets the user pick the Revit parameters holding the object type and element cost references. The
 * choices come from drop-downs filled from the project parameters, with allowNone true and
 * allowEdit false. On load the drop-downs are filled and then set from the config, and on unload
 * each combo's text is parsed back into the config's parameter objects. A button fills in the
 * standard Sigma parameter names at once.
 */
using System.Windows; // RoutedEventArgs etc
using AlviRia.Sigma.Integrations.Revit2026;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardPage3.xaml
    /// </summary>
    public partial class WizardPage3 : System.Windows.Controls.Page
    {

        public WizardPage3(WizardData wizardData)
        {
            InitializeComponent();
            this.DataContext = wizardData;

        }

        private void Page_Loaded(System.Object sender, RoutedEventArgs e)
        {
            LoadParamsFromConfig();
        }

        private void Page_Unloaded(System.Object sender, RoutedEventArgs e)
        {
            UpdateConfigFromParams();
        }

        private void LoadParamsFromConfig()
        {
            WizardData wizardData = (WizardData)this.DataContext;
            // Both lists must be filled before SetDropDownFromParameter selects the stored values
            // in them.
            wizardData.PopulateDropDown(cmbObjectTypeCostReferenceParam, allowNone: true, allowEdit: false, parameters: wizardData.RevitProjectParameters);
            wizardData.PopulateDropDown(cmbElementCostReferenceParam, allowNone: true, allowEdit: false, parameters: wizardData.RevitProjectParameters);
            wizardData.SetDropDownFromParameter(cmbObjectTypeCostReferenceParam, wizardData.Config.ObjectTypeCostReferenceParameter);
            wizardData.SetDropDownFromParameter(cmbElementCostReferenceParam, wizardData.Config.ElementCostReferenceParameter);

        }

        private void UpdateConfigFromParams()
        {
            WizardData wizardData = (WizardData)this.DataContext;
            // The stored parameters are rebuilt by calling FromString on the objects the config
            // already holds, using the text now shown in each combo.
            wizardData.Config.ObjectTypeCostReferenceParameter.FromString(cmbObjectTypeCostReferenceParam.Text);
            wizardData.Config.ElementCostReferenceParameter.FromString(cmbElementCostReferenceParam.Text);
        }

        private void SetSigmaStandardsButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = (WizardData)this.DataContext;
            // The config values are set first and each combo is then synced to them, since
            // Page_Unloaded overwrites the config from the combo text.
            wizardData.Config.ObjectTypeCostReferenceParameter.ParameterType = GroupByParameterType.NamedParameter;
            wizardData.Config.ObjectTypeCostReferenceParameter.Value = RevitUtilities.DefaultObjectTypeCostReferenceParameterName;
            wizardData.SetDropDownFromParameter(cmbObjectTypeCostReferenceParam, wizardData.Config.ObjectTypeCostReferenceParameter);
            wizardData.Config.ElementCostReferenceParameter.ParameterType = GroupByParameterType.NamedParameter;
            wizardData.Config.ElementCostReferenceParameter.Value = RevitUtilities.DefaultElementCostReferenceParameterName;
            wizardData.SetDropDownFromParameter(cmbElementCostReferenceParam, wizardData.Config.ElementCostReferenceParameter);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // WizardData passes on to page 4, and Page_Unloaded saves this page's choices.
            var nextPage = new WizardPage4((WizardData)this.DataContext);
            this.NavigationService.Navigate(nextPage);
        }

    }
}
