/*
 * Wizard page that chooses the export scope. The scope is either all elements or the categories
 * picked in a Windows Forms dialog. It can also leave for the advanced settings or move on to
 * WizardPage2. When the page unloads it writes the scope into the configuration's
 * ExportAllCategories flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardPage1.xaml
    /// </summary>
    public partial class WizardPage1 : Page
    {
        #region Fields

        /// <summary>
        /// Loaded fires again when the user comes back to this page, so the flag makes sure the
        /// previous page is dropped from history only once.
        /// </summary>
        private bool _removeIntro = true;

        #endregion Fields

        #region Constructor

        public WizardPage1(WizardData wizardData)
        {
            InitializeComponent();

            DataContext = wizardData;
            if (wizardData.AdvancedLink)
            {
                lblAdvanced.Visibility = Visibility.Visible;
            }
        }

        #endregion

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_removeIntro)
            {
                // Removing the entry before this page means Back cannot return to the intro or to
                // any earlier page.
                NavigationService.RemoveBackEntry();
                _removeIntro = false;
            }
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            var data = (WizardData)DataContext;

            // Categories are refreshed from the model and entries no longer present are removed
            // before the form opens, so it only shows what the model now contains.
            data.ConfigData.PopulateCategoriesFromModel(data.Config, false);
            data.Config.RemoveNotPresentedElements();

            using (var dlg = new WizardCategoryConfigurationForm(data.Config, data.ConfigData))
            {
                // Cancelling keeps the refreshed categories but leaves the scope and model
                // elements as they were.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    dlg.UpdateConfigurationFromForm(data.Config);
                    // The categories chosen replace "all elements", also when the page unloads.
                    data.Scope = WizardScope.SelectedElements;
                    data.ConfigData.UpdateModelElements(data.Config);
                }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (Parent is WizardDialogBox parent)
            {
                var data = (WizardData)DataContext;
                data.Result = WizardResult.OpenAdvancedSettings;

                parent.DialogResult = true;
                parent.Close();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            var page = new WizardPage2((WizardData)DataContext);
            NavigationService.Navigate(page);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            var data = (WizardData)DataContext;
            // For example, an AllElements scope sets ExportAllCategories to true, and any other
            // scope sets it to false, which WizardData's constructor maps back to the scope on the
            // next run.
            data.Config.ExportAllCategories = data.Scope == WizardScope.AllElements;
        }
    }
}
