/*
 * The first wizard page, shown when saved configuration files exist. It lists the .srixml files in
 * a combo box and shows the advanced group when any are found. Its buttons close the dialog with
 * RunAutomatic or OpenAdvancedSettings, or move on to WizardPage1 with the advanced link hidden.
 * Picking a file or factory settings loads that configuration, after optionally saving the current
 * one, and jumps to WizardPage5.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardIntro.xaml
    /// </summary>
    public partial class WizardIntro
    {
        readonly Autodesk.Revit.DB.Document _doc;

        public WizardIntro(WizardData wizardData, Autodesk.Revit.DB.Document doc)
        {
            InitializeComponent();

            this.DataContext = wizardData;
            _doc = doc;
            // The advanced group is made visible only when at least one configuration file was
            // listed.
            if (LoadConfigurationFile(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                this.gbAdvanced.Visibility = Visibility.Visible;
            }
        }

        private bool LoadConfigurationFile(string path)
        {
            // Check if the specified path exists
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return false;

            // Get all files in the directory
            string[] files = Directory.GetFiles(path, "*.srixml");

            // Add each file name to the drop-down
            foreach (string file in files)
            {
                // The drop-down handler treats index 0 as no choice and index 1 as factory
                // settings, so file names must come after those two entries.
                this.cmbConfigurationFileName.Items.Add(System.IO.Path.GetFileName(file));
            }
            return (files.Length > 0);
        }

        private void AutomaticButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the page is hosted directly in a WizardDialogBox.
            WizardDialogBox window = this.Parent as WizardDialogBox;
            if (window != null)
            {
                ((WizardData)this.DataContext).Result = WizardResult.RunAutomatic;
                // DialogResult true makes ShowDialog return true, which WizardCommand needs in
                // order to act on Result.
                window.DialogResult = true;
                window.Close();
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WizardDialogBox window = this.Parent as WizardDialogBox;
            if (window != null)
            {
                ((WizardData)this.DataContext).Result = WizardResult.OpenAdvancedSettings;

                window.DialogResult = true;
                window.Close();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = ((WizardData)this.DataContext);
            // The intro already offers the advanced link, so WizardPage1 hides its own.
            wizardData.AdvancedLink = false;
            WizardPage1 wizardPage1 = new WizardPage1(wizardData);
            this.NavigationService.Navigate(wizardPage1);
        }

        private void CmbConfigurationFileName_DropDownClosed(object sender, EventArgs e)
        {
            // Index 0 loads nothing.
            if (this.cmbConfigurationFileName.SelectedIndex>0)
            {
                WizardData wizardData = ((WizardData)this.DataContext);
                MessageBoxResult saveOldConfiguration = MessageBox.Show("Do you want to save the current configuration before loading the selected?",
                    "Load configuration from file", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch(saveOldConfiguration)
                {
                    // Cancel aborts the load; No skips saving and goes on to load.
                    case System.Windows.MessageBoxResult.Cancel:
                    {
                        return;
                    }

                    case System.Windows.MessageBoxResult.Yes:
                    {
                        SaveFileDialog sfd = new SaveFileDialog();
                        sfd.Title = "Specify Configuration File";
                        sfd.DefaultExt = ".srixml";
                        sfd.InitialDirectory = wizardData.ConfigData.ExtensibleStorage.ConfigPath;
                        // Suggests the Revit file name with .rvt replaced; for example
                        // "C:\p\House.rvt" gives "House.srixml". The replace is case-sensitive.
                        sfd.FileName = System.IO.Path.GetFileName(wizardData.RevitFileName.Replace(".rvt", ".srixml"));
                        sfd.Filter = "Sigma Revit Integration configuration files (*.srixml)|*.srixml";

                        Nullable<bool> fresult = sfd.ShowDialog();
                        // Cancelling the save dialog also aborts the load, so the current
                        // configuration is never replaced unsaved after the user chose Yes.
                        if (fresult == false)
                        {
                            return;
                        }
                        ImportExportFormUtils.SaveConfigToFile(wizardData.Config, sfd.FileName);
                        break;
                    }
                }

                if (this.cmbConfigurationFileName.SelectedIndex == 1)
                {
                    ImportExportFormUtils.LoadFactorySettings(wizardData.Config, _doc);
                }
                else
                {
                    // The file is found by combining the configuration folder with the selected
                    // text, which is the bare file name added when the list was filled.
                    ImportExportFormUtils.LoadConfigFromFile(wizardData.Config, 
                         System.IO.Path.Combine(wizardData.ConfigData.ExtensibleStorage.ConfigPath, cmbConfigurationFileName.Text), _doc);
                }

                // After a configuration is loaded, the wizard jumps straight to WizardPage5.
                WizardPage5 wizardPage5 = new WizardPage5(wizardData);
                this.NavigationService.Navigate(wizardPage5);
            }
        }
    }
}
