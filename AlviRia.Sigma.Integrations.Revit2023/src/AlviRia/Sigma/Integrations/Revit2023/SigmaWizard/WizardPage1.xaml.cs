/*
 * Wizard page for choosing which model categories to export, reached either from the intro or as
 * the first page. It edits the shared WizardData: the category dialog writes into its
 * configuration, and leaving the page turns the chosen scope into the ExportAllCategories flag.
 */
using System.Windows;
using System.Windows.Navigation;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard
{
	public partial class WizardPage1 : System.Windows.Controls.Page
	{
		/// <summary>
		/// Loaded fires again when the user navigates back to this page, so the back entry is
		/// removed only the first time.
		/// </summary>
		private bool _removeIntro = true;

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
				// Drops the previous journal entry, such as the intro page, so Back cannot return
				// to it.
				this.NavigationService.RemoveBackEntry();
				_removeIntro = false;
			}
		}

		private void SelectButton_Click(object sender, RoutedEventArgs e)
		{
			WizardData wizardData = (WizardData)this.DataContext;

            // Refreshes the categories from the model and drops those no longer present, before
            // the dialog shows them.
            wizardData.ConfigData.PopulateCategoriesFromModel(wizardData.Config, false);
            wizardData.Config.RemoveNotPresentedElements();

			using (WizardCategoryConfigurationForm form = new WizardCategoryConfigurationForm(wizardData.Config, wizardData.ConfigData))
			{
				if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
                    // Changes are written back only on OK; cancelling leaves config as it was
                    // after the refresh.
                    form.UpdateConfigurationFromForm(wizardData.Config);
                    wizardData.ConfigData.UpdateModelElements(wizardData.Config);
                }
			}
		}

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var win = this.Parent as WizardDialogBox;
            if (win != null)
            {
                ((WizardData)this.DataContext).Result = WizardResult.OpenAdvancedSettings;
                win.DialogResult = true;
                win.Close();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
			WizardPage2 wizardPage = new WizardPage2((WizardData)this.DataContext);
			this.NavigationService.Navigate(wizardPage);
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			WizardData wizardData = (WizardData)this.DataContext;
			// Runs on every unload, so the flag follows Scope whichever way the user leaves the
			// page.
			wizardData.Config.ExportAllCategories = wizardData.Scope == WizardScope.AllElements;
		}
	}
}
