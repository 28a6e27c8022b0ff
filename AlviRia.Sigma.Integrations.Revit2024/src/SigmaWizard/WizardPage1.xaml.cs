/*
 * Shows the wizard page where the user chooses the export scope, picks categories in a Windows
 * Forms dialog, and then moves to WizardPage2 or leaves for advanced settings. It works on the
 * shared WizardData, and when it unloads it writes the chosen scope back into the configuration's
 * ExportAllCategories flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2024.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardPage1.xaml
    /// </summary>
    public partial class WizardPage1 : Page
    {
        /// <summary>
        /// Makes sure only the first load removes a back entry; coming back from WizardPage2 must
        /// not remove further history.
        /// </summary>
        private bool _removeIntro = true;

        public WizardPage1(WizardData wizardData)
        {
            InitializeComponent();
            DataContext = wizardData;
            if(wizardData.AdvancedLink)
            {
                lblAdvanced.Visibility = Visibility.Visible;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_removeIntro)
            {
                // Drops the entry before this page, such as the intro, so Back cannot return
                // there.
                this.NavigationService.RemoveBackEntry();
                _removeIntro = false;
            }
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = (WizardData)DataContext;
            // Categories are refreshed from the model and absent elements removed before the form
            // opens; the form's changes are applied only when it closes with OK.
            wizardData.ConfigData.PopulateCategoriesFromModel(wizardData.Config, false);
            wizardData.Config.RemoveNotPresentedElements();
            using (WizardCategoryConfigurationForm form =
                new WizardCategoryConfigurationForm(wizardData.Config, wizardData.ConfigData))
            {
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    form.UpdateConfigurationFromForm(wizardData.Config);
                    wizardData.ConfigData.UpdateModelElements(wizardData.Config);
                }

            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WizardDialogBox window = Parent as WizardDialogBox;
            if (window != null)
            {
                ((WizardData)DataContext).Result = WizardResult.OpenAdvancedSettings;
                window.DialogResult = true;
                window.Close();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            WizardPage2 page2 = new WizardPage2((WizardData)DataContext);
            this.NavigationService.Navigate(page2);
        }

        /// <summary>
        /// Runs each time the page leaves the window, whether by navigating on or by closing, so
        /// the scope choice always reaches the configuration.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = (WizardData)DataContext;
            wizardData.Config.ExportAllCategories = wizardData.Scope == WizardScope.AllElements;
        }
    }
}
