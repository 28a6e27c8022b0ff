/*
 * Wizard step that chooses what to export. Its Select button refreshes the configuration's
 * categories from the model once and then edits them in a category form. A hyperlink closes the
 * wizard with OpenAdvancedSettings, and Next moves on to WizardPage2. Whenever the page unloads,
 * the chosen scope is written into config.ExportAllCategories.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlviRia.Sigma.Integrations.Revit2019.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardPage1.xaml
    /// </summary>
    public partial class WizardPage1 : Page
    {
        public WizardPage1(WizardData wizardData)
        {
            InitializeComponent();
            this.DataContext = wizardData;

            if (wizardData.AdvancedLink)
                lblAdvanced.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Lets only the first Loaded event remove the back entry, so Back cannot return to the
        /// page shown before this one.
        /// </summary>
        private bool _removeIntro = true;
        /// <summary>
        /// The model refresh runs only on the first Select click on this page instance; later
        /// clicks reuse the config as the form left it.
        /// </summary>
        private bool _reloadCategories = true;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_removeIntro)
            {
                NavigationService.RemoveBackEntry();
                _removeIntro = false;
            }
        }

        private void selectButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = (WizardData) this.DataContext;

            if (_reloadCategories)
            {
                // Present flags are cleared before the model refresh and unflagged entries are
                // removed after it, so this order must be kept.
                wizardData.Config.ClearIsPresentFlag();
                wizardData.ConfigData.PopulateCategoriesFromModel(wizardData.Config);

                wizardData.Config.RemoveNotPresentedElements();
                _reloadCategories = false;
            }

            using (WizardCategoryConfigurationForm frm = new WizardCategoryConfigurationForm(wizardData.Config, wizardData.ConfigData))
            {
                // Only OK writes the form back to the config and then pushes the config to the
                // model elements; any other result discards the form's changes.
                if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    frm.UpdateConfigurationFromForm(wizardData.Config);

                    wizardData.ConfigData.UpdateModelElements(wizardData.Config);
                }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WizardDialogBox dlg = this.Parent as WizardDialogBox;

            if (dlg != null)
            {
                WizardData wizardData = (WizardData)this.DataContext;
                
                wizardData.Result = WizardResult.OpenAdvancedSettings;

                dlg.DialogResult = true;
                dlg.Close();
            }
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            WizardPage2 wPage2 = new WizardPage2((WizardData) this.DataContext);
            NavigationService.Navigate(wPage2);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // This runs on every unload, including when the page is left for WizardPage2, so the
            // scope set on the page decides ExportAllCategories.
            WizardData wizardData = (WizardData)this.DataContext;

            wizardData.Config.ExportAllCategories = (wizardData.Scope == WizardScope.AllElements);
        }
    }
}
