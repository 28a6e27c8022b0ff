/*
 * Hosts the wizard pages in a NavigationWindow owned by Revit's main window. It creates the
 * WizardData that every page shares and opens on WizardIntro when saved .srixml configuration
 * files exist in the storage's config folder, and on WizardPage1 otherwise. Pages can call
 * AdjustHeight to resize the window within the height it was designed with.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Navigation;

namespace AlviRia.Sigma.Integrations.Revit2019.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardDialogBox.xaml
    /// </summary>
    public partial class WizardDialogBox : NavigationWindow
    {
        WizardData wizardData = null;

        public WizardData WizardData { get { return wizardData; } }

        public WizardDialogBox(string revitFileName, ExportConfiguration.ExportConfiguration config, List<string> revitProjectParameters,
                                IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();

            // Setting Revit's main window as owner keeps the dialog above Revit and lets
            // CenterOwner center it there.
            System.Windows.Interop.IWin32Window revitWindow = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            helper.Owner = revitWindow.Handle;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            // The designed minimum height is saved before any page changes MinHeight, and
            // AdjustHeight uses it as the floor.
            _defaultMinHeight = this.MinHeight;

            wizardData = new WizardData(revitFileName, config, revitProjectParameters, exportConfigurationData);

            if (ConfigurationFilesExist(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                WizardIntro wPage = new WizardIntro(wizardData);
                NavigationService.Navigate(wPage);
            }
            else
            {
                WizardPage1 wPage1 = new WizardPage1(wizardData);
                NavigationService.Navigate(wPage1);
            }

        }

        /// <summary>
        /// True only when the folder exists and holds at least one *.srixml file.
        /// </summary>
        private bool ConfigurationFilesExist(string path)
        {
            if (string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path)) return false;

            string[] files = System.IO.Directory.GetFiles(path, "*.srixml");

            return (files.Length > 0);
        }

        private double _defaultMinHeight;

        /// <summary>
        /// With shrink at 0, MinHeight can only grow, because newHeight is raised to it. For
        /// example, with MinHeight 400, a saved floor of 300, shrink 150 and newHeight 280, minH
        /// drops to 250, is clamped to 300, and both MinHeight and Height become 300.
        /// </summary>
        public void AdjustHeight(double newHeight, double shrink)
        {
            double minH = this.MinHeight;

            if (shrink > 0)
            {
                minH = minH - shrink;
                if (minH < _defaultMinHeight) minH = _defaultMinHeight;
            }

            if (newHeight < minH) newHeight = minH;

            if (this.Height != newHeight)
            {
                this.MinHeight = newHeight;
                this.Height = newHeight;
            }
        }
    }
}
