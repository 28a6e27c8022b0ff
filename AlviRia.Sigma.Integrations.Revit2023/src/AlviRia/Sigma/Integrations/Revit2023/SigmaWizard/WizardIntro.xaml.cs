/*
 * First wizard page, shown when saved configuration files exist. It lists those files in a combo
 * box and offers three ways forward: run the automatic export, open the advanced settings, or
 * continue to WizardPage1 for the step-by-step path. Picking a combo entry loads either factory
 * settings or the chosen file into the shared configuration, optionally saving the current one
 * first, and then jumps to WizardPage5. The automatic and advanced choices close the dialog with
 * DialogResult true and leave the decision in WizardData.Result for WizardCommand.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Autodesk.Revit.DB;

using Microsoft.Win32;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard
{
    public partial class WizardIntro : Page
    {
        private readonly Document _doc;

        public WizardIntro(WizardData wizardData, Document doc)
        {
            InitializeComponent();
            this.DataContext = wizardData;
            _doc = doc;
            // The advanced group stays hidden unless at least one .srixml file was found.
            if (LoadConfigurationFile(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                this.gbAdvanced.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Names are added after any existing items and without their folder; the load handler puts
        /// the folder back with Path.Combine.
        /// </summary>
        private bool LoadConfigurationFile(String path)
        {
            if (String.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return false;
            }

            String[] files = Directory.GetFiles(path, "*.srixml");

            foreach (String file in files)
            {
                this.cmbConfigurationFileName.Items.Add(Path.GetFileName(file));
            }

            return files.Length != 0;
        }

        private void AutomaticButton_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when the page is hosted directly in WizardDialogBox; setting DialogResult
            // to true makes ShowDialog in WizardCommand return true.
            var win = this.Parent as WizardDialogBox;
            if (win != null)
            {
                ((WizardData)this.DataContext).Result = WizardResult.RunAutomatic;
                win.DialogResult = true;
                win.Close();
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
            WizardData wizardData = (WizardData)this.DataContext;
            // Hides WizardPage1's advanced link when the user arrives there by this route.
            wizardData.AdvancedLink = false;
            WizardPage1 wizardPage = new WizardPage1(wizardData);
            this.NavigationService.Navigate(wizardPage);
        }

        private void CmbConfigurationFileName_DropDownClosed(object sender, EventArgs e)
        {
            // Index 0 does nothing; index 1 loads factory settings, and any higher index loads the
            // file named by the combo text.
            if (this.cmbConfigurationFileName.SelectedIndex > 0)
            {
                WizardData wizardData = (WizardData)this.DataContext;

                // Cancel leaves the configuration unchanged; No loads the selection without saving
                // first.
                MessageBoxResult result = MessageBox.Show("Do you want to save the current configuration before loading the selected?", "Load configuration from file", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Cancel:
                        return;
                    case MessageBoxResult.Yes:
                        {
                            // The suggested name comes from the Revit file, so a document path
                            // ending in Tower.rvt suggests Tower.srixml inside the configuration
                            // folder.
                            SaveFileDialog saveDialog = new SaveFileDialog
                            {
                                Title = "Specify Configuration File",
                                DefaultExt = ".srixml",
                                InitialDirectory = wizardData.ConfigData.ExtensibleStorage.ConfigPath,
                                FileName = Path.GetFileName(wizardData.RevitFileName.Replace(".rvt", ".srixml")),
                                Filter = "Sigma Revit Integration configuration files (*.srixml)|*.srixml"
                            };
                            // Cancelling the save dialog also abandons the load.
                            if (saveDialog.ShowDialog() == false)
                            {
                                return;
                            }
                            ImportExportFormUtils.SaveConfigToFile(wizardData.Config, saveDialog.FileName);
                        }
                        break;
                }
                if (this.cmbConfigurationFileName.SelectedIndex == 1)
                {
                    ImportExportFormUtils.LoadFactorySettings(wizardData.Config, _doc);
                }
                else
                {
                    ImportExportFormUtils.LoadConfigFromFile(wizardData.Config, Path.Combine(wizardData.ConfigData.ExtensibleStorage.ConfigPath, this.cmbConfigurationFileName.Text), _doc);
                }
                // Loading skips the intermediate pages and goes straight to WizardPage5 with the
                // loaded configuration.
                WizardPage5 wizardPage = new WizardPage5(wizardData);
                this.NavigationService.Navigate(wizardPage);
            }
        }
    }
}
