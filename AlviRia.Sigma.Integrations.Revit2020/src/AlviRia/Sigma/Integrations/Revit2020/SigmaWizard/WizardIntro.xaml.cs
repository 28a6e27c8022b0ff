/*
 * First wizard page, shown only when saved configuration files exist. It offers to run the stored
 * configuration automatically, open the advanced settings, continue to WizardPage1, or load a
 * configuration and jump straight to WizardPage5. Each closing choice records its result in the
 * shared WizardData and closes the host dialog with DialogResult true.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaWizard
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

            // The advanced group, which contains the file list, stays hidden when no files are
            // found.
            if (LoadConfigurationFile(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                this.gbAdvanced.Visibility = Visibility.Visible;
            }
        }
      
        /// <summary>
        /// File names without their folder are appended after any items already in the box. The
        /// drop-down handler treats index 0 as no choice and index 1 as factory settings, and
        /// rebuilds each full path from ConfigPath.
        /// </summary>
        private bool LoadConfigurationFile(string path)
        {

            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return false;

            string[] files = Directory.GetFiles(path, "*.srixml");

            foreach (string file in files)
            {
                cmbConfigurationFileName.Items.Add(Path.GetFileName(file));
            }

            return files.Length > 0;
        }

        private void automaticButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is closed only when this page is hosted directly by WizardDialogBox;
            // otherwise the click does nothing.
            WizardDialogBox w = this.Parent as WizardDialogBox;

            if (w != null)
            {
                WizardData d = (WizardData)this.DataContext;
                d.Result = WizardResult.RunAutomatic;

                w.DialogResult = true;
                w.Close();
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WizardDialogBox w = this.Parent as WizardDialogBox;

            if (w != null)
            {
                WizardData d = (WizardData)this.DataContext;
                d.Result = WizardResult.OpenAdvancedSettings;

                w.DialogResult = true;
                w.Close();
            }
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData d = (WizardData)this.DataContext;
            // Hides WizardPage1's advanced link, since this page already offered it.
            d.AdvancedLink = false;

            WizardPage1 page = new WizardPage1(d);
            this.NavigationService.Navigate(page);
        }

        private void cmbConfigurationFileName_DropDownClosed(object sender, EventArgs e)
        {
            if (cmbConfigurationFileName.SelectedIndex > 0)
            {
                WizardData d = (WizardData)this.DataContext;

                MessageBoxResult result = System.Windows.MessageBox.Show("Do you want to save the current configuration before loading the selected?", "Load configuration from file", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                // Cancel abandons the load, No loads without saving, and Yes saves first.
                switch (result)
                {
                    case MessageBoxResult.Cancel:
                        return;
                    case MessageBoxResult.Yes:

                        SaveFileDialog dlg = new SaveFileDialog();
                        dlg.Title = "Specify Configuration File";
                        dlg.DefaultExt = ".srixml";
                        dlg.InitialDirectory = d.ConfigData.ExtensibleStorage.ConfigPath;
                        // The default name comes from the Revit file name, so C:\p\house.rvt gives
                        // house.srixml. The match on .rvt is case-sensitive.
                        dlg.FileName = System.IO.Path.GetFileName(d.RevitFileName.Replace(".rvt", ".srixml"));
                        dlg.Filter = "Sigma Revit Integration configuration files (*.srixml)|*.srixml";
                        bool? dlgresult = dlg.ShowDialog();
                        // Closing the save dialog without saving also abandons the load.
                        if (dlgresult == false)
                        {
                            return;
                        }

                        ImportExportFormUtils.SaveConfigToFile(d.Config, dlg.FileName);

                        break;
                }

                if (cmbConfigurationFileName.SelectedIndex == 1)
                {
                    ImportExportFormUtils.LoadFactorySettings(d.Config);
                }
                else
                {
                    ImportExportFormUtils.LoadConfigFromFile(d.Config, Path.Combine(d.ConfigData.ExtensibleStorage.ConfigPath, cmbConfigurationFileName.Text));
                }

                // Goes straight to WizardPage5 with the loaded configuration, skipping the pages
                // in between.
                WizardPage5 page = new WizardPage5(d);
                this.NavigationService.Navigate(page);

            }
        }

    }
}
