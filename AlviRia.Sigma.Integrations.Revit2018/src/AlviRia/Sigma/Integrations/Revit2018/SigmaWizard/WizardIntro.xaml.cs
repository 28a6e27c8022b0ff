/*
 * Intro page of the wizard, shown when saved configuration files exist. It lists the .srixml file
 * names in the configuration combo and offers four routes. An automatic run or advanced settings
 * closes the dialog, after writing Result on the shared WizardData and setting DialogResult true.
 * Next goes to WizardPage1. Picking a configuration loads it into the shared configuration and
 * jumps to WizardPage5.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2018.RevitProjectParameters;

namespace AlviRia.Sigma.Integrations.Revit2018.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardIntro.xaml
    /// </summary>
    public partial class WizardIntro : Page
    {
        public WizardIntro( WizardData wizardData )
        {
            InitializeComponent();
            DataContext = wizardData;

            // The advanced group box is shown only when at least one configuration file was
            // listed.
            if (LoadConfigurationFile(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                gbAdvanced.Visibility = Visibility.Visible;
            }
        }

        private bool LoadConfigurationFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return false;
            }

            string[] files = Directory.GetFiles(path, "*.srixml");
            foreach( string f  in files )
            {
                // Only file names are stored; the load handler rebuilds the full path from
                // ConfigPath and the combo text.
                cmbConfigurationFileName.Items.Add( Path.GetFileName( f ) );
            }

            return files.Length > 0;
        }

        private void automaticButton_Click(object sender, RoutedEventArgs e)
        {
            // If the page is not hosted directly in a WizardDialogBox, the click does nothing.
            WizardDialogBox win = this.Parent as WizardDialogBox;
            if (win != null)
            {
                WizardData wizData = (WizardData)this.DataContext;
                wizData.Result = WizardResult.RunAutomatic;
                win.DialogResult = true;
                win.Close();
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
            WizardData wizData = (WizardData)this.DataContext;
            // Clearing AdvancedLink here makes page 1 hide its advanced-settings label.
            wizData.AdvancedLink = false;
            WizardPage1 p = new WizardPage1(wizData);
            this.NavigationService.Navigate(p);
        }

        private void cmbConfigurationFileName_DropDownClosed(object sender, EventArgs e)
        {
            // Index 0 is never acted on; index 1 loads factory settings, and any higher index
            // loads the file named by the combo text.
            if (cmbConfigurationFileName.SelectedIndex > 0)
            {
                WizardData wizData = (WizardData)this.DataContext;

                MessageBoxResult result = MessageBox.Show("Do you want to save the current configuration before loading the selected?", "Load configuration from file", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                // Cancel leaves the configuration unchanged and stays on this page.
                if( result == MessageBoxResult.Cancel )
                {
                    return;
                }

                if( result == MessageBoxResult.Yes )
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Title = "Specify Configuration File";
                    saveFileDialog.DefaultExt = ".srixml";
                    saveFileDialog.InitialDirectory = wizData.ConfigData.ExtensibleStorage.ConfigPath;
                    // The suggested name comes from the Revit file name, so "C:\p\Tower.rvt"
                    // becomes "Tower.srixml"; the replacement is case-sensitive, so ".RVT" is kept
                    // as is.
                    saveFileDialog.FileName = Path.GetFileName(wizData.RevitFileName.Replace(".rvt", ".srixml"));
                    saveFileDialog.Filter = "Sigma Revit Integration configuration files (*.srixml)|*.srixml";
                    // Cancelling the save dialog also abandons the load.
                    if (saveFileDialog.ShowDialog() == false)
                    {
                        return;
                    }

                    ImportExportFormUtils.SaveConfigToFile(wizData.Config, saveFileDialog.FileName);
                }

                if (cmbConfigurationFileName.SelectedIndex == 1)
                {
                    ImportExportFormUtils.LoadFactorySettings( wizData.Config );
                }
                else
                {
                    ImportExportFormUtils.LoadConfigFromFile(wizData.Config, Path.Combine( wizData.ConfigData.ExtensibleStorage.ConfigPath, cmbConfigurationFileName.Text ) );
                }

                // After loading, the wizard skips straight to page 5.
                WizardPage5 p = new WizardPage5(wizData);
                this.NavigationService.Navigate(p);
            }
        }
    }

}
