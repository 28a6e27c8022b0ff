/*
 * First wizard page, shown when saved `.srixml` configuration files exist. It lists those files
 * and offers three routes. Automatic export and advanced settings each set `WizardData.Result` and
 * close the parent dialog with `DialogResult` true for `WizardCommand` to act on. Next continues
 * to `WizardPage1`. Choosing an entry in the configuration combo can save the current settings to
 * a file first, then loads factory settings or the chosen file into the shared config and jumps to
 * `WizardPage5`.
 */
using System;
using System.Linq;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using Autodesk.Revit.DB;
using Autodesk.Windows;

namespace AlviRia.Sigma.Integrations.Revit2022.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardIntro.xaml
    /// </summary>
    public partial class WizardIntro : Page
    {
        private Document _doc;

        public WizardIntro(WizardData wizardData, Document doc)
        {
            InitializeComponent();
            this.DataContext = wizardData;
            _doc = doc;
            // The advanced group box is made visible only when at least one configuration file was
            // found.
            if (LoadConfigurationFile(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                gbAdvanced.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Adds the bare file names (without folder) of every `*.srixml` file in `path` to the
        /// combo and reports whether any exist. The drop-down handler treats index 0 as nothing to
        /// load, index 1 as factory settings and any other index as a file in `ConfigPath`.
        /// </summary>
        private bool LoadConfigurationFile(string path)
        {

            if (!String.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                string[] files = System.IO.Directory.GetFiles(path, "*.srixml");
                foreach (string fileName in files)
                {
                    cmbConfigurationFileName.Items.Add(System.IO.Path.GetFileName(fileName));
                }
                return (files.Length > 0);
            }
            else
                return false;
        }

        /// <summary>
        /// Leads `WizardCommand` to reload the stored configuration and export with it. When the
        /// page is not hosted directly by `WizardDialogBox`, the click does nothing.
        /// </summary>
        private void automaticButton_Click(object sender, RoutedEventArgs e)
        {
            // automatic export with the default settings
            WizardDialogBox parent = this.Parent as WizardDialogBox;
            if (parent != null)
            {

                WizardData wizardData = (WizardData)this.DataContext;
                wizardData.Result = WizardResult.RunAutomatic;

                parent.DialogResult = true;
                parent.Close();
            }
        }

        /// <summary>
        /// `OpenAdvancedSettings` makes `WizardCommand` hand over to the full export settings
        /// command instead of exporting here.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // advanced options
            WizardDialogBox parent = this.Parent as WizardDialogBox;
            if (parent != null)
            {

                WizardData wizardData = (WizardData)this.DataContext;
                wizardData.Result = WizardResult.OpenAdvancedSettings;

                parent.DialogResult = true;
                parent.Close();
            }
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData data = (WizardData)this.DataContext;
            // The intro already offers the advanced link, so `WizardPage1` is told not to show its
            // own.
            data.AdvancedLink = false;

            WizardPage1 page1 = new WizardPage1(data);
            this.NavigationService.Navigate(page1);
        }
        /// <summary>
        /// Cancel in the question box aborts without loading. No skips saving. Yes asks for a file
        /// name, and cancelling that dialog also aborts.
        /// </summary>
        private void cmbConfigurationFileName_DropDownClosed(object sender, EventArgs e)
        {
            if (cmbConfigurationFileName.SelectedIndex > 0)
            {
                WizardData data = (WizardData)this.DataContext;
                var result = MessageBox.Show("Do you want to save the current configuration before loading the selected?", "Load configuration from file", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Cancel:
                        return;
                    case MessageBoxResult.Yes:
                        Microsoft.Win32.SaveFileDialog dlg1 = new Microsoft.Win32.SaveFileDialog();
                        {
                            dlg1.Title = "Specify Configuration File";
                            dlg1.DefaultExt = ".srixml";
                            dlg1.InitialDirectory = data.ConfigData.ExtensibleStorage.ConfigPath;
                            // Suggests the Revit file's name with `.rvt` replaced. For example, a
                            // model at `...\Tower.rvt` is offered as `Tower.srixml` in the
                            // configuration folder.
                            dlg1.FileName = Path.GetFileName(data.RevitFileName.Replace(".rvt", ".srixml"));
                            dlg1.Filter = "Sigma Revit Integration configuration files (*.srixml)|*.srixml";
                        }
                        var dlgResult = dlg1.ShowDialog();

                        if (dlgResult == false)
                        {
                            return;
                        }
                        ImportExportFormUtils.SaveConfigToFile(data.Config, dlg1.FileName);
                        break;
                }
                // Loading replaces the settings in the shared config object that later pages and
                // `WizardCommand` use.
                if (cmbConfigurationFileName.SelectedIndex == 1)
                {
                    ImportExportFormUtils.LoadFactorySettings(data.Config, _doc);
                }
                else
                {
                    ImportExportFormUtils.LoadConfigFromFile(data.Config,
                            Path.Combine(data.ConfigData.ExtensibleStorage.ConfigPath, cmbConfigurationFileName.Text), _doc);
                }

                // After loading, the wizard jumps to `WizardPage5` rather than continuing through
                // the earlier pages.
                WizardPage5 page = new WizardPage5(data);
                this.NavigationService.Navigate(page);
            }
        }
    }
}
