using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Page 4 of the quick setup wizard.
    /// Specify a Sigma project library for the Revit model.
    /// </summary>
    public partial class WizardPage4 : Page
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public WizardPage4(WizardData wizardData)
        {
            // This page has no Unloaded handler; the library path is written to Config as soon as
            // the dialog closes.
            InitializeComponent();

            this.DataContext = wizardData;
        }

        #endregion // Constructor

        #region Event Handlers

        /// <summary>
        /// Show or hide the project library name.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            AdjustVisibility();
        }

        #endregion // Event Handlers

        #region Private Methods

        /// <summary>
        /// Hidden keeps the layout space, so the page does not reflow when the library label and
        /// box appear.
        /// </summary>
        private void AdjustVisibility()
        {
            // Config.LibraryFileName is the only state used here; the text box is only a view of
            // it.
            WizardData wizardData = (WizardData)this.DataContext;

            // Library name
            if (!String.IsNullOrEmpty(wizardData.Config.LibraryFileName))
            {
                this.libraryLabel.Visibility = System.Windows.Visibility.Visible;
                this.libraryFileName.Visibility = System.Windows.Visibility.Visible;
                this.libraryFileName.Text = wizardData.Config.LibraryFileName;
            }
            else
            {
                this.libraryLabel.Visibility = System.Windows.Visibility.Hidden;
                this.libraryFileName.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Offer to create a library for the current Revit project
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void createLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            // The suggested library name comes from the Revit file with .rvt replaced by .sli, for
            // example C:\a\b.rvt becomes C:\a\b.sli.
            WizardData wizardData = (WizardData)this.DataContext;

            // Get suggested project library name
            string filePath;
            if (!String.IsNullOrEmpty(wizardData.Config.LibraryFileName))
                filePath = wizardData.Config.LibraryFileName;
            else
                filePath = wizardData.RevitFileName.Replace(".rvt", ".sli");

            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = "Specify Sigma Project Library";
            saveDialog.DefaultExt = ".sli";
            saveDialog.InitialDirectory = System.IO.Path.GetDirectoryName(filePath);
            saveDialog.FileName = System.IO.Path.GetFileName(filePath);
            saveDialog.Filter = "Sigma Libraries (.sli)|*.sli";
            if (saveDialog.ShowDialog() == true)
            {
                wizardData.Config.LibraryFileName = saveDialog.FileName;
            }
            else
            {
                // Cancelling the dialog clears any library already chosen, not just the new
                // choice.
                wizardData.Config.LibraryFileName = null;
            }

            // Update UI
            AdjustVisibility();
        }

        /// <summary>
        /// Proceed to displaying the summary of the quick setup wizard results.
        /// </summary>
        /// <param name="sender">button object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            // On to the next page
            WizardPage5 wizardPage5 = new WizardPage5((WizardData)this.DataContext);
            // No Unloaded save is needed here because Config already holds the library path.
            this.NavigationService.Navigate(wizardPage5);
        }

        #endregion // Private Methods
    }
}
