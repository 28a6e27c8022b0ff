/*
 * Hosts the wizard as a WPF navigation window owned by the Revit main window. The constructor
 * creates the shared `WizardData` from the document path and the loaded configuration. It opens on
 * `WizardIntro` when `.srixml` configuration files exist in the configured folder, and on
 * `WizardPage1` otherwise. Pages close the window with `DialogResult` set and can resize it
 * through `AdjustHeight`.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2022.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardDialogBox.xaml
    /// </summary>
    public partial class WizardDialogBox : NavigationWindow
    {
        private WizardData wizardData = null;
        private double _defaultMinHeight;

        public WizardDialogBox(Document doc, ExportConfiguration.ExportConfiguration config,
            List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();

            // Making the Revit window the owner lets `CenterOwner` center the dialog over Revit.
            System.Windows.Interop.IWin32Window window = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            var helper = new System.Windows.Interop.WindowInteropHelper(this) { Owner = window.Handle };
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The `MinHeight` from XAML, kept as the floor that `AdjustHeight` never shrinks
            // below.
            _defaultMinHeight = this.MinHeight;

            wizardData = new WizardData(doc.PathName, config,
                revitProjectParameters, exportConfigurationData);

            // Runs the same `*.srixml` check that `WizardIntro` repeats when filling its list, so
            // the intro appears only when it will have files to offer.
            if (ConfigurationFilesExist(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                WizardIntro intro = new WizardIntro(wizardData, doc);
                this.NavigationService.Navigate(intro);
            }
            else
            {
                WizardPage1 page1 = new WizardPage1(wizardData);
                this.NavigationService.Navigate(page1);
            }
        }

        public WizardData WizardData
        { 
            get
            {
                return this.wizardData;
            }
        }

        private bool ConfigurationFilesExist(string path)
        {
            if (!String.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                string[] files = System.IO.Directory.GetFiles(path, "*.srixml");
                return (files.Length > 0);
            }
            else
                return false;
        }
        /// <summary>
        /// Grows or shrinks the window and pins `MinHeight` to the new height. Without `shrink`,
        /// the floor is the current `MinHeight`, so the window can only grow. With `shrink`, the
        /// floor drops by that amount but not below the original minimum. For example, `MinHeight`
        /// 400, original 300, shrink 150 gives a floor of 300, and a requested 280 becomes 300.
        /// </summary>
        public void AdjustHeight(double newHeight, double shrink)
        {
            double shrinkedHeight = this.MinHeight;
            if (shrink > 0)
            {
                shrinkedHeight -= shrink;
                if (shrinkedHeight < _defaultMinHeight)
                {
                    shrinkedHeight = _defaultMinHeight;
                }
            }
            if (newHeight < shrinkedHeight)
            {
                newHeight = shrinkedHeight;
            }
            if (this.Height != newHeight)
            {
                this.MinHeight = newHeight;
                this.Height = newHeight;   
            }
        }
    }
}
