/*
 * The first wizard step, where the user picks the export scope and can refine categories in a
 * Windows Forms dialog. On its first load it removes the previous page from navigation history.
 * Each time it unloads, it writes the chosen scope back into the configuration as the
 * all-categories flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2025.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardPage1.xaml
    /// </summary>
    public partial class WizardPage1
    {
        /// <summary>
        /// Ensures the back entry is removed only on the first load, so that returning from
        /// WizardPage2 does not trim history again.
        /// </summary>
        bool _removeIntro = true;

        public WizardPage1(WizardData wizardData)
        {
            InitializeComponent();

            DataContext = wizardData;

            if (wizardData.AdvancedLink)
            {
                this.lblAdvanced.Visibility = Visibility.Visible;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_removeIntro)
            {
                // Removing the entry means Back cannot return to WizardIntro.
                NavigationService.RemoveBackEntry();
                _removeIntro = false;
            }
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = ((WizardData)DataContext);

            // Categories are refreshed from the model, and elements no longer present are removed,
            // before the form opens. The form's choices are applied only on OK.
            wizardData.ConfigData.PopulateCategoriesFromModel(wizardData.Config, includeNotPresentCategories: false);
            wizardData.Config.RemoveNotPresentedElements();

            using (WizardCategoryConfigurationForm form =
                new WizardCategoryConfigurationForm(wizardData.Config, wizardData.ConfigData))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.UpdateConfigurationFromForm(wizardData.Config);
                    wizardData.ConfigData.UpdateModelElements(wizardData.Config);
                }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WizardDialogBox window = this.Parent as WizardDialogBox;
            if (window != null)
            {
                ((WizardData)DataContext).Result = WizardResult.OpenAdvancedSettings;
                window.DialogResult = true;
                window.Close();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            WizardPage2 wizardPage2 = new WizardPage2((WizardData)DataContext);
            NavigationService.Navigate(wizardPage2);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = ((WizardData)DataContext);
            // Runs on every unload, including moving to WizardPage2 or closing the dialog, so the
            // flag always follows the last scope chosen.
            wizardData.Config.ExportAllCategories = (wizardData.Scope == WizardScope.AllElements);
        }
    }
}
