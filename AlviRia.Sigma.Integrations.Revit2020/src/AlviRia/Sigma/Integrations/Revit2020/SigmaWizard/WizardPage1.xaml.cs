/*
 * Category step of the wizard: the user picks categories in a Windows Forms dialog, can jump to
 * the advanced settings, or moves on to WizardPage2. When the page unloads, the chosen scope is
 * written back to the configuration.
 */
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;
using System.Windows;
using System.Windows.Controls;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardPage1.xaml
    /// </summary>
    public partial class WizardPage1 : Page
    {
        /// <summary>
        /// On first load the previous journal entry is removed, so Back cannot return to the intro
        /// page.
        /// </summary>
        private bool _removeIntro = true;
        /// <summary>
        /// The category list is rebuilt from the model only on the first Select click for this page
        /// instance: presence flags are cleared, the present categories are read, and absent ones
        /// are removed.
        /// </summary>
        private bool _reloadCategories = true;

        public WizardPage1(WizardData wizardData)
        {
            InitializeComponent();

            this.DataContext = wizardData;
            if (wizardData.AdvancedLink)
            {
                this.lblAdvanced.Visibility = Visibility.Visible;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_removeIntro)
            {
                this.NavigationService.RemoveBackEntry();
                _removeIntro = false;
            }
        }

        private void selectButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData d = (WizardData)this.DataContext;

            if (_reloadCategories)
            {
                d.Config.ClearIsPresentFlag();
                d.ConfigData.PopulateCategoriesFromModel(d.Config);
                d.Config.RemoveNotPresentedElements();
                _reloadCategories = false;
            }

            using (WizardCategoryConfigurationForm form = new WizardCategoryConfigurationForm(d.Config, d.ConfigData))
            {
                // The configuration and the model elements are updated only when the form returns
                // OK.
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    form.UpdateConfigurationFromForm(d.Config);

                    d.ConfigData.UpdateModelElements(d.Config);
                }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WizardDialogBox w = this.Parent as WizardDialogBox;

            if (w != null)
            {
                WizardData d = (WizardData)this.DataContext;
                d.Result = WizardResult.OpenAdvancedSettings;

                w.DialogResult = true;
                w.Close();
            }
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            WizardPage2 page = new WizardPage2((WizardData)this.DataContext);
            this.NavigationService.Navigate(page);
        }

        /// <summary>
        /// Runs whenever the page leaves the window, including moving to WizardPage2, and sets
        /// ExportAllCategories from the chosen scope.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            WizardData d = (WizardData)this.DataContext;
            d.Config.ExportAllCategories = d.Scope == WizardScope.AllElements;
        }
    }
}
