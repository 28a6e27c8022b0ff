/*
 * A WPF navigation window that hosts the wizard pages and is owned by Revit's main window. It
 * creates the WizardData shared by all pages. It starts at WizardIntro when the configuration
 * folder holds .srixml files, and at WizardPage1 otherwise. Pages can resize it through
 * AdjustHeight.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using MessageBox = System.Windows.MessageBox;

namespace AlviRia.Sigma.Integrations.Revit2025.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardDialogBox.xaml
    /// </summary>
    public partial class WizardDialogBox
    {
        readonly WizardData wizardData;
        public WizardData WizardData
        {
            get
            {
                return wizardData;
            }
        }

        readonly double _defaultMinHeight;

        public WizardDialogBox(Document doc, ExportConfiguration.ExportConfiguration config, List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();

            // Making Revit's main window the owner lets CenterOwner place the dialog over Revit.
            IWin32Window win = new RevitUtilities.WindowHandle(ComponentManager.ApplicationWindow);
            new WindowInteropHelper(this).Owner = win.Handle;

            // Set position and show wizard form
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The height limit from the XAML is kept as the floor that AdjustHeight never shrinks
            // below.
            _defaultMinHeight = base.MinHeight;
            this.wizardData = new WizardData(doc.PathName, config, revitProjectParameters, exportConfigurationData);
            
            // This is the same .srixml test that WizardIntro uses to fill its file list.
            if (ConfigurationFilesExist(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                WizardIntro wizardIntro = new WizardIntro(this.wizardData, doc);
                this.NavigationService.Navigate(wizardIntro);
            }
            else
            {
                WizardPage1 wizardPage1 = new WizardPage1(this.wizardData);
                this.NavigationService.Navigate(wizardPage1);
            }
        }

        private bool ConfigurationFilesExist(string path)
        {
            // Check if the specified path exists
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return false;

            // Get all files in the directory
            string[] files = Directory.GetFiles(path, "*.srixml");

            return files.Length > 0;
        }

        /// <summary>
        /// Without a shrink, the height can only grow, because MinHeight is raised to every new
        /// height. Example: MinHeight 500, default 400, shrink 150 gives 350, which is clamped to
        /// 400; a requested height of 380 then becomes 400.
        /// </summary>
        public void AdjustHeight(double newHeight, double shrink)
        {
            double minHeightAdj = MinHeight;
            if (shrink > 0)
            {
                minHeightAdj -= shrink;
                if (minHeightAdj < _defaultMinHeight)
                {
                    minHeightAdj = _defaultMinHeight;
                }
            }
            if (newHeight < minHeightAdj)
            {
                newHeight = minHeightAdj;
            }

            // MinHeight and Height are changed together, and only when the height actually
            // differs.
            if (Height != newHeight)
            {
                MinHeight = newHeight;
                Height = newHeight;
              
            }
        }
      
    }
}
