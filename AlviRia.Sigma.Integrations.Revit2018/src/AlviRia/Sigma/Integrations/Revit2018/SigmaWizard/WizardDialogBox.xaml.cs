/*
 * Hosts the wizard pages in a window owned by the Revit main window and chooses the first page.
 * The intro page is shown when the configuration folder holds at least one .srixml file, and page
 * 1 otherwise. It creates the WizardData shared by every page and exposes it, so WizardCommand can
 * read the result after ShowDialog returns.
 */
using System.IO;
using System.Windows.Interop;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2018.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardDialogBox.xaml
    /// </summary>
    public partial class WizardDialogBox
    {
        private WizardData wizardData = null;
        public WizardData WizardData { get { return wizardData; } }
        private double _defaultMinHeight;

        public WizardDialogBox(string revitFileName, AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration.ExportConfiguration config, System.Collections.Generic.List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData )
        {
            InitializeComponent();
            // Setting the Revit main window as owner through interop lets CenterOwner place the
            // dialog over Revit.
            var revitWindowsHandle = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            var interopHelper = new WindowInteropHelper(this);
            interopHelper.Owner = revitWindowsHandle.Handle;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            // The minimum height from the XAML is kept as the floor that AdjustHeight never
            // shrinks below.
            _defaultMinHeight = MinHeight;

            wizardData = new WizardData( revitFileName, config, revitProjectParameters, exportConfigurationData );

            if( ConfigurationFilesExist( wizardData.ConfigData.ExtensibleStorage.ConfigPath ) )
            {
                WizardIntro p = new WizardIntro(wizardData);
                this.NavigationService.Navigate(p);
            }
            else
            {
                WizardPage1 p = new WizardPage1(wizardData);
                this.NavigationService.Navigate(p);
            }
        }

        private bool ConfigurationFilesExist( string path )
        {
            // A null or empty path, or a folder that does not exist, counts as having no
            // configuration files.
            if( string.IsNullOrEmpty( path ) || !Directory.Exists( path ) )
            {
                return false;
            }

            string[] files = Directory.GetFiles( path, "*.srixml" );

            return files.Length > 0;
        }

        /// <summary>
        /// For example, with MinHeight 500, a default of 400 and shrink 150, the floor becomes 350
        /// and is raised to 400; a request of 380 becomes 400. If Height differs, both MinHeight
        /// and Height are set to 400, so the user cannot drag the window below the size last
        /// requested.
        /// </summary>
        public void AdjustHeight(double newHeight, double shrink)
        {
            var minHeight = MinHeight;
            if (shrink > 0)
            {
                minHeight -= shrink;
                if (minHeight < _defaultMinHeight)
                {
                    minHeight = _defaultMinHeight;
                }
            }
            if (newHeight < minHeight)
            {
                newHeight = minHeight;
            }
            if (Height != newHeight)
            {
                MinHeight = newHeight;
                Height = newHeight;
            }
        }

    }
}
