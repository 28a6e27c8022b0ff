/*
 * First step page of the wizard. The user picks categories in a Windows Forms dialog and chooses a
 * scope, can leave for advanced settings, or moves on to page 2. On its first load it removes the
 * previous journal entry, so Back cannot return to the intro page. When it unloads it writes the
 * scope into ExportAllCategories.
 */
using System.Windows;
using System.Windows.Controls;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2018.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardPage1.xaml
    /// </summary>
    public partial class WizardPage1 : Page
    {
        /// <summary>
        /// Page_Loaded runs again each time the page is navigated back to; this flag limits the
        /// back-entry removal to the first load.
        /// </summary>
        private bool _removeIntro = true;
        /// <summary>
        /// Categories are re-read from the model only on the first Select click for this page
        /// instance.
        /// </summary>
        private bool _reloadCategories = true;

        public WizardPage1(WizardData wizardData)
        {
            InitializeComponent();
            DataContext = wizardData;
            if( wizardData.AdvancedLink )
            {
                lblAdvanced.Visibility = Visibility.Visible;
            }
        }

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
            WizardData wizData = (WizardData)this.DataContext;
            if (_reloadCategories)
            {
                // Order matters: flags are cleared, then the categories found in the model are
                // marked, then anything left unmarked is removed.
                wizData.Config.ClearIsPresentFlag();
                wizData.ConfigData.PopulateCategoriesFromModel( wizData.Config );
                wizData.Config.RemoveNotPresentedElements();

                _reloadCategories = false;
            }

            using ( WizardCategoryConfigurationForm categoryDialog = new WizardCategoryConfigurationForm(wizData.Config, wizData.ConfigData) )
            {
                // Only OK copies the form's choices into the configuration and pushes them to the
                // model elements.
                if (categoryDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    categoryDialog.UpdateConfigurationFromForm(wizData.Config);
                    wizData.ConfigData.UpdateModelElements( wizData.Config );
                }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WizardDialogBox win = this.Parent as WizardDialogBox;
            if (win != null)
            {
                WizardData wizData = (WizardData)this.DataContext;
                wizData.Result = WizardResult.OpenAdvancedSettings;
                win.DialogResult = true;
                win.Close();
            }
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            WizardPage2 p = new WizardPage2((WizardData)this.DataContext);
            this.NavigationService.Navigate(p);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Translate the scope to the exporter config
            WizardData wizData = (WizardData)this.DataContext;
            // Runs when the user navigates away, so later pages see ExportAllCategories matching
            // the scope chosen here.
            wizData.Config.ExportAllCategories = wizData.Scope == WizardScope.AllElements;
        }
    }

}
