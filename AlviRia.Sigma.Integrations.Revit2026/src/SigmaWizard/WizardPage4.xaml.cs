/*
 * Lets the user choose where the Sigma project library (.sli) is saved and shows the chosen path.
 * The path is written straight into Config.LibraryFileName from the save dialog, so unlike the
 * earlier pages nothing is saved on unload. The label and path box are visible only while a path
 * is set.
 */
using System;
using System.Windows; // RoutedEventArgs etc
using AlviRia.Sigma.Integrations.Revit2026;
using Microsoft.Win32;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardPage4.xaml
    /// </summary>
    public partial class WizardPage4 : System.Windows.Controls.Page
    {

        public WizardPage4(WizardData wizardData)
        {
            InitializeComponent();
            this.DataContext = wizardData;

        }

        private void Page_Loaded(System.Object sender, RoutedEventArgs e)
        {
            AdjustVisibility();
        }

        private void AdjustVisibility()
        {
            WizardData wizardData = (WizardData)this.DataContext;
            if (!string.IsNullOrEmpty(wizardData.Config.LibraryFileName))
            {
                libraryLabel.Visibility = System.Windows.Visibility.Visible;
                libraryFileName.Visibility = System.Windows.Visibility.Visible;
                libraryFileName.Text = wizardData.Config.LibraryFileName;
            }
            else
            {
                // Hidden, unlike Collapsed, keeps their layout space, so the page does not shift
                // when a path appears.
                libraryLabel.Visibility = System.Windows.Visibility.Hidden;
                libraryFileName.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void CreateLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = (WizardData)this.DataContext;
            string fileName;
            if (!string.IsNullOrEmpty(wizardData.Config.LibraryFileName))
            {
                fileName = wizardData.Config.LibraryFileName;
            }
            else
            {
                // The default name derives from the Revit file, so house.rvt gives house.sli.
                // Replace is case-sensitive and changes every ".rvt" in the path.
                fileName = wizardData.RevitFileName.Replace(".rvt", ".sli");
            }

            var dlg = new SaveFileDialog
            {
                Title = "Specify Sigma Project Library",
                DefaultExt = ".sli",
                InitialDirectory = System.IO.Path.GetDirectoryName(fileName),
                FileName = System.IO.Path.GetFileName(fileName),
                Filter = "Sigma Libraries (.sli)|*.sli"
            };

            bool? result = dlg.ShowDialog();
            // Cancelling sets the path to null rather than keeping the prior value, so the label
            // and box hide again.
            if (result ?? false)
                wizardData.Config.LibraryFileName = dlg.FileName;
            else
                wizardData.Config.LibraryFileName = null;
            AdjustVisibility();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // The same WizardData moves on to page 5.
            var nextPage = new WizardPage5((WizardData)this.DataContext);
            this.NavigationService.Navigate(nextPage);
        }

    }
}
