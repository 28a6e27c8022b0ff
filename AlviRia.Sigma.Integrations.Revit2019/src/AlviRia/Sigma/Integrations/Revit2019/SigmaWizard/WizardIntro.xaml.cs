/*
 * First wizard page, shown when saved configuration files exist. It lists those files and offers
 * four ways on. The automatic button and the hyperlink close the dialog with RunAutomatic or
 * OpenAdvancedSettings, and Next moves to WizardPage1 without the advanced label. Choosing a
 * configuration entry can first save the current settings, then loads factory or file settings
 * into the shared config and jumps to WizardPage5.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;

namespace AlviRia.Sigma.Integrations.Revit2019.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardIntro.xaml
    /// </summary>
    public partial class WizardIntro : Page
    {
        public WizardIntro(WizardData wizardData)
        {
            InitializeComponent();

            this.DataContext = wizardData;

            // The group box stays hidden unless at least one configuration file is found.
            if (LoadConfigurationFile(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                gbAdvanced.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Only file names are added, so the load below joins the selected name back onto
        /// ConfigPath.
        /// </summary>
        private bool LoadConfigurationFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) return false;
            
            string[] files = Directory.GetFiles(path, "*.srixml");

            foreach (string s in files)
            {
                cmbConfigurationFileName.Items.Add(Path.GetFileName(s));
            }

            return (files.Length > 0);
        }

        private void automaticButton_Click(object sender, RoutedEventArgs e)
        {
            // If the page is not hosted directly in a WizardDialogBox, Parent is not one and the
            // click does nothing.
            WizardDialogBox dlg = this.Parent as WizardDialogBox;

            if (dlg != null)
            {
                WizardData wizardData = (WizardData)this.DataContext;
                
                wizardData.Result = WizardResult.RunAutomatic;

                // Setting DialogResult makes ShowDialog return true, which WizardCommand needs
                // before it acts on Result.
                dlg.DialogResult = true;
                dlg.Close();
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WizardDialogBox dlg = this.Parent as WizardDialogBox;

            if (dlg != null)
            {
                WizardData wizardData = (WizardData)this.DataContext;
                
                wizardData.Result = WizardResult.OpenAdvancedSettings;

                dlg.DialogResult = true;
                dlg.Close();
            }
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = (WizardData)this.DataContext;
            // Clearing AdvancedLink makes WizardPage1 hide its advanced label.
            wizardData.AdvancedLink = false;

            WizardPage1 wPage1 = new WizardPage1(wizardData);
            NavigationService.Navigate(wPage1);
        }

        private void cmbConfigurationFileName_DropDownClosed(object sender, System.EventArgs e)
        {
            // Index 0 does nothing, so closing the list on the first entry loads nothing.
            if (cmbConfigurationFileName.SelectedIndex > 0)
            {
                WizardData wizardData = (WizardData)this.DataContext;

                MessageBoxResult result = MessageBox.Show("Do you want to save the current configuration before loading the selected?", "Load configuration from file", 
                                                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                switch (result)
                {
                    // Cancel stops the load; No falls through and loads without saving.
                    case MessageBoxResult.Cancel:
                        return;

                    case MessageBoxResult.Yes:
                        SaveFileDialog openDialog = new SaveFileDialog();
                        openDialog.Title = "Specify Configuration File";
                        openDialog.DefaultExt = ".srixml";
                        openDialog.InitialDirectory = wizardData.ConfigData.ExtensibleStorage.ConfigPath;
                        // Suggests the model's file name with .rvt replaced, so C:\p\House.rvt
                        // becomes House.srixml.
                        openDialog.FileName = System.IO.Path.GetFileName(wizardData.RevitFileName.Replace(".rvt", ".srixml"));
                        openDialog.Filter = "Sigma Revit Integration configuration files (*.srixml)|*.srixml";
                        // Cancelling the save dialog also cancels the load.
                        if (openDialog.ShowDialog() == false) return;

                        ImportExportFormUtils.SaveConfigToFile(wizardData.Config, openDialog.FileName);

                        break;
                }

                // by default index 0 - (blank) - don't load config, 1 - factory settings, so everything else will be from a file
                if (cmbConfigurationFileName.SelectedIndex == 1)
                {
                    ImportExportFormUtils.LoadFactorySettings(wizardData.Config);
                }
                else
                {
                    // cmbConfigurationFileName.Text is the chosen file name, joined with the
                    // config folder it was listed from.
                    ImportExportFormUtils.LoadConfigFromFile(wizardData.Config, Path.Combine(wizardData.ConfigData.ExtensibleStorage.ConfigPath, cmbConfigurationFileName.Text));
                }

                // Loading a configuration skips the earlier steps and goes straight to WizardPage5
                // with the updated config.
                WizardPage5 wPage5 = new WizardPage5(wizardData);
                NavigationService.Navigate(wPage5);
            }
        }

    }
}
