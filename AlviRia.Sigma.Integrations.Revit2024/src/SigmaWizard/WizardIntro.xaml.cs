/*
 * Serves as the wizard's first page when configuration files exist: it lists the .srixml files and
 * offers four ways on. The Automatic button and the advanced settings link store a result in
 * WizardData and close the dialog. Next continues to WizardPage1. Choosing a file in the combo
 * loads that configuration, after an optional save of the current one, and then jumps to
 * WizardPage5.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace AlviRia.Sigma.Integrations.Revit2024.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardIntro.xaml
    /// </summary>
    public partial class WizardIntro : Page
    {
        /// <summary>
        /// Needed to load factory settings or a configuration file against the model.
        /// </summary>
        private readonly Autodesk.Revit.DB.Document _doc;

        public WizardIntro(WizardData wizardData, Autodesk.Revit.DB.Document doc)
        {
            InitializeComponent();
            DataContext = wizardData;
            _doc = doc;

            // The advanced group is shown only when at least one configuration file was listed.
            if(LoadConfigurationFile(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                gbAdvanced.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// File names are appended after any items the page markup already defines, which matters
        /// for the index checks in the drop-down handler.
        /// </summary>
        private bool LoadConfigurationFile(string path)
        {
            if (!String.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                string[] srixmlFiles = Directory.GetFiles(path, "*.srixml");
                foreach(string file in srixmlFiles)
                {
                    cmbConfigurationFileName.Items.Add(Path.GetFileName(file));
                }

                return srixmlFiles.Length > 0;
            }

            return false;
        }

        /// <summary>
        /// WizardCommand reloads the stored configuration for this result, so choices made here are
        /// not kept.
        /// </summary>
        private void AutomaticButton_Click(object sender, RoutedEventArgs e)
        {
            WizardDialogBox window = Parent as WizardDialogBox;
            if (window != null)
            {
                ((WizardData)DataContext).Result = WizardResult.RunAutomatic;
                // DialogResult true makes ShowDialog return true, which WizardCommand needs before
                // it acts on Result.
                window.DialogResult = true;
                window.Close();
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

        /// <summary>
        /// Clearing AdvancedLink hides the advanced label on WizardPage1, since this page already
        /// offers the link.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = (WizardData)DataContext;

            wizardData.AdvancedLink = false;
            WizardPage1 page = new WizardPage1(wizardData);
            NavigationService.Navigate(page);
        }

        /// <summary>
        /// Runs whenever the list closes, even without a change. Index 0 is ignored, index 1 loads
        /// factory settings, and any higher index loads the file named by the combo text from the
        /// configuration folder.
        /// </summary>
        private void CmbConfigurationFileName_DropDownClosed(object sender, EventArgs e)
        {
            if(cmbConfigurationFileName.SelectedIndex > 0)
            {
                WizardData wizardData = (WizardData)DataContext;

                MessageBoxResult messageBoxResult = MessageBox.Show("Do you want to save the current configuration before loading the selected?",
                    "Load configuration from file", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                // Cancel aborts the load, while No loads without saving.
                if (messageBoxResult == MessageBoxResult.Cancel) return;

                if(messageBoxResult == MessageBoxResult.Yes)
                {
                    // The suggested name comes from the Revit file name, for example "Tower.rvt"
                    // becomes "Tower.srixml". The replace is case-sensitive, so "Tower.RVT" is
                    // left unchanged.
                    Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
                    {
                        Title = "Specify Configuration File",
                        DefaultExt = ".srixml",
                        InitialDirectory = wizardData.ConfigData.ExtensibleStorage.ConfigPath,
                        FileName = Path.GetFileName(wizardData.RevitFileName.Replace(".rvt", ".srixml")),
                        Filter = "Sigma Revit Integration configuration files (*.srixml)|*.srixml"
                    };

                    // Cancelling the save dialog aborts the whole load, not just the save.
                    if (saveFileDialog.ShowDialog() == false) return;

                    ImportExportFormUtils.SaveConfigToFile(wizardData.Config, saveFileDialog.FileName);
                }

                if(cmbConfigurationFileName.SelectedIndex == 1)
                {
                    ImportExportFormUtils.LoadFactorySettings(wizardData.Config, _doc);
                }
                else
                {
                    ImportExportFormUtils.LoadConfigFromFile(wizardData.Config,
                                                             Path.Combine(wizardData.ConfigData.ExtensibleStorage.ConfigPath,
                                                                          cmbConfigurationFileName.Text), _doc);
                }

                // After a configuration is loaded, the earlier pages are skipped and the wizard
                // goes straight to WizardPage5.
                WizardPage5 page = new WizardPage5(wizardData);
                NavigationService.Navigate(page);
            }
        }
    }
}
