/*
 * Wizard start page shown when saved .srixml configurations exist. It lists them in a combo box
 * and offers several ways on. Two buttons record a WizardResult and close the dialog as accepted.
 * Next goes to WizardPage1 with the advanced link hidden. Picking a configuration can first save
 * the current one, then loads factory settings or the chosen file into the shared configuration
 * and jumps ahead to WizardPage5.
 */
using System;
using System.IO;
using System.Windows;
using Autodesk.Revit.DB;
using Microsoft.Win32;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardIntro.xaml
    /// </summary>
    public partial class WizardIntro
    {
        private readonly Document _doc;

        public WizardIntro(WizardData wizardData, Document doc)
        {
            InitializeComponent();
            DataContext = wizardData;
            _doc = doc;

            // The advanced group is shown only when at least one configuration file was found.
            if (LoadConfigurationFile(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                gbAdvanced.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Appends bare file names after any items already in the combo box; an empty or missing
        /// path adds nothing and returns false.
        /// </summary>
        private bool LoadConfigurationFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return false;
            }
            var files =  Directory.GetFiles(path, "*.srixml");
            foreach (var configPath in files)
            {
                cmbConfigurationFileName.Items.Add(Path.GetFileName(configPath));
            }
            return files.Length > 0;
        }

        private void AutomaticButton_Click(object sender, RoutedEventArgs e)
        {
            // If the page's Parent is not the WizardDialogBox, the click does nothing and no
            // result is recorded.
            if (Parent is WizardDialogBox parent)
            {
                var data = (WizardData) DataContext;
                data.Result = WizardResult.RunAutomatic;

                // An accepted dialog result makes WizardCommand act on the Result just stored.
                parent.DialogResult = true;
                parent.Close();
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (Parent is WizardDialogBox parent)
            {
                var data = (WizardData) DataContext;
                data.Result = WizardResult.OpenAdvancedSettings;

                parent.DialogResult = true;
                parent.Close();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            var data = (WizardData)DataContext;
            // The advanced option is already offered on this page, so WizardPage1 hides its own
            // label.
            data.AdvancedLink = false;
            var page = new WizardPage1(data);
            NavigationService.Navigate(page);
        }

        private void CmbConfigurationFileName_DropDownClosed(object sender, EventArgs e)
        {
            // Index 0 does nothing and index 1 loads factory settings, so only entries from index
            // 2 on are loaded as files.
            if (cmbConfigurationFileName.SelectedIndex > 0)
            {
                var data = (WizardData) DataContext;
                var res = MessageBox.Show(
                    "Do you want to save the current configuration before loading the selected?",
                    "Load configuration from file", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                // Cancel stops here without loading anything; No skips the save and goes straight
                // to loading.
                if (res == MessageBoxResult.Cancel)
                {
                    return;
                }
                if (res == MessageBoxResult.Yes)
                {
                    var saveFileDialog = new SaveFileDialog
                    {
                        Title = "Specify Configuration File",
                        DefaultExt = ".srixml",
                        InitialDirectory = data.ConfigData.ExtensibleStorage.ConfigPath,
                        FileName = Path.GetFileName(data.RevitFileName.Replace(".rvt", ".srixml")),
                        Filter = "Sigma Revit Integration configuration files (*.srixml)|*.srixml"
                    };

                    // Closing the save dialog with a false result also stops the load, so nothing
                    // is overwritten unless the save went ahead.
                    if (saveFileDialog.ShowDialog() == false)
                    {
                        return;
                    }

                    ImportExportFormUtils.SaveConfigToFile(data.Config, saveFileDialog.FileName);
                }

                if (cmbConfigurationFileName.SelectedIndex == 1)
                {
                    ImportExportFormUtils.LoadFactorySettings(data.Config, _doc);
                }
                else
                {
                    // The shown text is a bare file name, so it is joined with the configuration
                    // folder that it was listed from.
                    ImportExportFormUtils.LoadConfigFromFile(data.Config, Path.Combine(data.ConfigData.ExtensibleStorage.ConfigPath, cmbConfigurationFileName.Text), _doc);
                }

                // The loaded configuration replaces the middle steps, so the wizard goes straight
                // to WizardPage5.
                var page = new WizardPage5(data);
                NavigationService.Navigate(page);
            }
        }
    }
}
