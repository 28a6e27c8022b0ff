using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Page 3 of the quick setup wizard.
    /// Select guid parameters for object type and element cost reference 
    /// for creating unique GUID5D parameters in Revit model.
    /// </summary>
    public partial class WizardPage3 : Page
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WizardPage3(WizardData wizardData)
        {
            // Both combo boxes are editable, so a name that is not in the list can still be typed
            // and saved.
            InitializeComponent();

            this.DataContext = wizardData;
        }

        /// <summary>
        /// Load configuration settings into the drop-down control list boxes.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded refills the lists each time the page is shown, including after navigating
            // back.
            LoadParamsFromConfig();
        }

        /// <summary>
        /// Update configuration parameters with user selections.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the page writes the combo box text back into the existing Config parameters.
            UpdateConfigFromParams();
        }

        /// <summary>
        /// Load configuration settings from Config into the drop-down control list boxes
        /// </summary>
        private void LoadParamsFromConfig()
        {
            WizardData wizardData = (WizardData)this.DataContext;

            // Guid parameters
            wizardData.PopulateDropDown(this.cmbObjectTypeCostReferenceParam, true, false, wizardData.RevitProjectParameters);
            // Both lists are filled with the same flags, which differ from those used for the CBS
            // levels.
            wizardData.PopulateDropDown(this.cmbElementCostReferenceParam, true, false, wizardData.RevitProjectParameters);

            wizardData.SetDropDownFromParameter(this.cmbObjectTypeCostReferenceParam, wizardData.Config.ObjectTypeCostReferenceParameter);
            wizardData.SetDropDownFromParameter(this.cmbElementCostReferenceParam, wizardData.Config.ElementCostReferenceParameter);
        }

        /// <summary>
        /// Update configuration parameters with user selections from the screen
        /// </summary>
        private void UpdateConfigFromParams()
        {
            // FromString changes the existing parameter objects in place, so Config keeps the same
            // instances.
            WizardData wizardData = (WizardData)this.DataContext;

            // Guid parameters
            wizardData.Config.ObjectTypeCostReferenceParameter.FromString(this.cmbObjectTypeCostReferenceParam.Text);
            // The combo box text is used as it stands, so an empty box is passed to FromString.
            wizardData.Config.ElementCostReferenceParameter.FromString(this.cmbElementCostReferenceParam.Text);
        }

        /// <summary>
        /// Set Sigma standard guid parameter names.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void setSigmaStandardsButton_Click(object sender, RoutedEventArgs e)
        {
            // The standard names go straight into Config; Unloaded later re-parses the text shown
            // in the combo boxes.
            WizardData wizardData = (WizardData)this.DataContext;

            // Object type
            wizardData.Config.ObjectTypeCostReferenceParameter.ParameterType = GroupByParameterType.NamedParameter;
            wizardData.Config.ObjectTypeCostReferenceParameter.Value = RevitUtilities.DefaultObjectTypeCostReferenceParameterName;
            // The combo box is updated so that the Unloaded save reads the same value that was
            // just set.
            wizardData.SetDropDownFromParameter(this.cmbObjectTypeCostReferenceParam, wizardData.Config.ObjectTypeCostReferenceParameter);

            // Instance
            wizardData.Config.ElementCostReferenceParameter.ParameterType = GroupByParameterType.NamedParameter;
            wizardData.Config.ElementCostReferenceParameter.Value = RevitUtilities.DefaultElementCostReferenceParameterName;
            wizardData.SetDropDownFromParameter(this.cmbElementCostReferenceParam, wizardData.Config.ElementCostReferenceParameter);
        }

        /// <summary>
        /// Proceed to specifying the project library.
        /// </summary>
        /// <param name="sender">button object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            // On to the next page
            WizardPage4 wizardPage4 = new WizardPage4((WizardData)this.DataContext);
            // Leaving the page fires Unloaded, so both reference parameters are saved before
            // WizardPage4.
            this.NavigationService.Navigate(wizardPage4);
        }
    }
}
