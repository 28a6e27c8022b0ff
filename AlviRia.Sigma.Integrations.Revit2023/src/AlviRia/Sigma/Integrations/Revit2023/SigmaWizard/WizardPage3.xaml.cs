/*
 * Picks the two cost reference parameters, one for object types and one for element instances,
 * from drop-downs filled with the Revit project parameters. Both are loaded from the shared
 * WizardData config when the page loads and written back by parsing the combo texts when it
 * unloads. A button fills both with the RevitUtilities default names, and Next moves to page 4
 * with the same data.
 */
using System.Windows;
using System.Windows.Controls;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard
{
	/// <summary>
	/// Interaction logic for WizardPage3.xaml
	/// </summary>
	public partial class WizardPage3
	{
		#region Constructors
		public WizardPage3(WizardData wizardData)
		{
			this.InitializeComponent();

			this.DataContext = wizardData;
		}
		#endregion

		#region Event Handlers
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			this.LoadParamsFromConfig();
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			this.UpdateConfigFromParams();
		}
		#endregion

		private void LoadParamsFromConfig()
		{
			var wizardData = (WizardData)this.DataContext;
			wizardData.PopulateDropDown(this.cmbObjectTypeCostReferenceParam, true, false, wizardData.RevitProjectParameters);
			wizardData.PopulateDropDown(this.cmbElementCostReferenceParam, true, false, wizardData.RevitProjectParameters);
			wizardData.SetDropDownFromParameter(this.cmbObjectTypeCostReferenceParam, wizardData.Config.ObjectTypeCostReferenceParameter);
			wizardData.SetDropDownFromParameter(this.cmbElementCostReferenceParam, wizardData.Config.ElementCostReferenceParameter);
		}

		private void UpdateConfigFromParams()
		{
			var wizardData = (WizardData)this.DataContext;
			// FromString updates the existing parameter objects in place instead of replacing
			// them, so anything holding these config objects sees the new values.
			wizardData.Config.ObjectTypeCostReferenceParameter.FromString(this.cmbObjectTypeCostReferenceParam.Text);
			wizardData.Config.ElementCostReferenceParameter.FromString(this.cmbElementCostReferenceParam.Text);
		}

		private void SetSigmaStandardsButton_Click(object sender, RoutedEventArgs e)
		{
			// set params
			var wizardData = (WizardData)this.DataContext;

			// The config objects are set first and the combos are then refreshed from them.
			// Page_Unloaded later parses the combo text back into the config, so both must show
			// the same defaults.
			wizardData.Config.ObjectTypeCostReferenceParameter.ParameterType = GroupByParameterType.NamedParameter;
			wizardData.Config.ObjectTypeCostReferenceParameter.Value = RevitUtilities.DefaultObjectTypeCostReferenceParameterName;
			wizardData.SetDropDownFromParameter(this.cmbObjectTypeCostReferenceParam, wizardData.Config.ObjectTypeCostReferenceParameter);

			wizardData.Config.ElementCostReferenceParameter.ParameterType = GroupByParameterType.NamedParameter;
			wizardData.Config.ElementCostReferenceParameter.Value = RevitUtilities.DefaultElementCostReferenceParameterName;
			wizardData.SetDropDownFromParameter(this.cmbElementCostReferenceParam, wizardData.Config.ElementCostReferenceParameter);
		}

		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			var page = new WizardPage4((WizardData)this.DataContext);
			this.NavigationService.Navigate(page);
		}
	}
}
