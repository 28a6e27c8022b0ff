/*
 * Scope page of the wizard. The first time it loads it drops the previous history entry, so Back
 * cannot return to the intro. The select button refreshes the config's categories from the model
 * and edits them in a Windows Forms dialog. The advanced link closes the wizard with
 * `OpenAdvancedSettings`, and Next moves to `WizardPage2`. On unload the chosen `Scope` is written
 * back to `ExportAllCategories`.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit;
using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2022.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardPage1.xaml
    /// </summary>
    public partial class WizardPage1 : Page
    {
        /// <summary>
        /// `Page_Loaded` also fires when the page is shown again through back navigation. This flag
        /// limits removal to the first load, so later loads leave the history alone.
        /// </summary>
        private bool _removeIntro = true;

        public WizardPage1(WizardData wizardData)
        {
            InitializeComponent();
            this.DataContext = wizardData;

            if (wizardData.AdvancedLink)
            {
                lblAdvanced.Visibility = Visibility.Visible;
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
            WizardData wizardData = (WizardData)this.DataContext;
            
            // populate the config to the list of configuration elements from currently open 5D project
            wizardData.ConfigData.PopulateCategoriesFromModel(wizardData.Config, false);
            // Runs after the populate call so it operates on the refreshed category list.
            wizardData.Config.RemoveNotPresentedElements();

            using (WizardCategoryConfigurationForm form = new WizardCategoryConfigurationForm(wizardData.Config,
                wizardData.ConfigData))
            {
                // Only OK copies the form's choices into the config and pushes them to the model
                // elements. Cancel leaves the config as refreshed above.
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    form.UpdateConfigurationFromForm(wizardData.Config);
                    wizardData.ConfigData.UpdateModelElements(wizardData.Config);
                }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // open up advanced setting dialog
            WizardDialogBox parent = this.Parent as WizardDialogBox;
            if (parent != null)
            {

                WizardData wizardData = (WizardData)this.DataContext;
                wizardData.Result = WizardResult.OpenAdvancedSettings;

                parent.DialogResult = true;
                parent.Close();
            }
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {

            WizardPage2 page2 = new WizardPage2((WizardData)this.DataContext);
            this.NavigationService.Navigate(page2);
        }

        /// <summary>
        /// Unloaded fires whenever the page is navigated away from, so the scope choice reaches the
        /// config before any later page or export reads it. This is the reverse of the mapping in
        /// `WizardData`'s constructor.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            WizardData wd = (WizardData)this.DataContext;
            wd.Config.ExportAllCategories = wd.Scope == WizardScope.AllElements;
        }
    }
}
