/*
 * Hosts the wizard pages in a modal window owned by the Revit main window and builds the
 * WizardData that every page shares. It opens on WizardIntro when the configuration folder holds
 * .srixml files, and on WizardPage1 otherwise. Pages can call AdjustHeight to resize the window
 * within a floor set by the height declared in XAML.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Windows;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardDialogBox.xaml
    /// </summary>
    public partial class WizardDialogBox
    {
        #region Fields

        private readonly WizardData wizardData;
        /// <summary>
        /// The MinHeight from XAML, taken before any resizing, is the lowest value AdjustHeight
        /// will ever go down to.
        /// </summary>
        private readonly double _defaultMinHeight;

        #endregion Fields

        #region Constructor

        public WizardDialogBox(Document doc, ExportConfiguration.ExportConfiguration config, List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();
            IWin32Window revitWindow = new RevitUtilities.WindowHandle(ComponentManager.ApplicationWindow);

            // The proper window ownership should be set to make the window be treated as the MOLAL window (i.e. modal to specific window rather than Revit) in a proper way.
            new WindowInteropHelper(this).Owner = revitWindow.Handle;

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _defaultMinHeight = MinHeight;

            // doc.PathName becomes RevitFileName, which WizardIntro uses to suggest a name when
            // saving a configuration file.
            wizardData = new WizardData(doc.PathName, config, revitProjectParameters, exportConfigurationData);

            if (ConfigurationFilesExist(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                var intro = new WizardIntro(wizardData, doc);
                NavigationService.Navigate(intro);
            }
            else
            {
                var page1 = new WizardPage1(wizardData);
                NavigationService.Navigate(page1);
            }
        }

        /// <summary>
        /// Looks only at the top level of the folder; an empty or missing path counts as having no
        /// files.
        /// </summary>
        private bool ConfigurationFilesExist(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return false;
            }
            return Directory.GetFiles(path, "*.srixml").Length > 0;
        }

        /// <summary>
        /// For example, with MinHeight 500, a default of 400 and shrink 150, the floor becomes 350
        /// and is raised to 400, so a newHeight of 380 becomes 400. MinHeight is set to the new
        /// height, so with shrink 0 the window can only grow.
        /// </summary>
        public void AdjustHeight(double newHeight, double shrink)
        {
            var acualMinHeight = MinHeight;

            if (shrink > 0)
            {
                acualMinHeight -= shrink;
                if (acualMinHeight < _defaultMinHeight)
                {
                    acualMinHeight = _defaultMinHeight;
                }
            }

            if (newHeight < acualMinHeight)
            {
                newHeight = acualMinHeight;
            }

            if (Height != newHeight)
            {
                MinHeight = newHeight;
                Height = newHeight;
            }
        }

        #endregion Constructor

        public WizardData WizardData
        {
            get
            {
                return wizardData;
            }
        }
    }
}
