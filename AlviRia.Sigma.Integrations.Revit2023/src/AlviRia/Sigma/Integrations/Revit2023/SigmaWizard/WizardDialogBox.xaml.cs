/*
 * Hosts the wizard pages in a navigation window owned by the main Revit window and creates the
 * WizardData they all share. The first page depends on whether the configuration folder holds any
 * .srixml files: the intro page when it does, WizardPage1 otherwise. AdjustHeight lets pages
 * resize the window while keeping the designed minimum height as a floor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;

using Autodesk.Revit.DB;

using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using System.IO;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard
{
	public partial class WizardDialogBox : NavigationWindow
	{
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		private readonly WizardData wizardData;
        private readonly double _defaultMinHeight;

        public WizardData WizardData {get{return this.wizardData;}}

        public WizardDialogBox(Document doc, ExportConfiguration.ExportConfiguration config, List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
		{
			InitializeComponent();

			// Setting the owner through the interop helper gives CenterOwner the Revit window to
			// center on.
			IWin32Window owner = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
			WindowInteropHelper window = new WindowInteropHelper(this) { Owner = owner.Handle };
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Captured before any AdjustHeight call raises MinHeight, so it stays the designed
            // floor.
            _defaultMinHeight = this.MinHeight;

            this.wizardData = new WizardData(doc.PathName, config, revitProjectParameters, exportConfigurationData);
            if (ConfigurationFilesExist(this.wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                WizardIntro wizardIntro = new WizardIntro(this.wizardData, doc);
                this.NavigationService.Navigate(wizardIntro);
            }
            else
            {
                WizardPage1 wizardPage = new WizardPage1(this.wizardData);
                this.NavigationService.Navigate(wizardPage);
            }
		}

        private bool ConfigurationFilesExist(string path)
        {
            if (String.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return false;
            }

            String[] files = Directory.GetFiles(path, "*.srixml");

            return files.Length != 0;
        }

        /// <summary>
        /// A positive shrink lowers the current minimum, but never below the designed one; without
        /// a shrink the minimum cannot drop. The target height is raised to that minimum and, when
        /// it differs from Height, becomes both Height and MinHeight. For example, with a designed
        /// minimum of 400, MinHeight 500 and shrink 150, min becomes 350 and is clamped back to
        /// 400, so a newHeight of 380 gives 400.
        /// </summary>
        public void AdjustHeight(double newHeight, double shrink)
        {
            double min = MinHeight;

            if (shrink > 0.0)
            {
                min -= shrink;
                if (min < _defaultMinHeight)
                {
                    min = _defaultMinHeight;
                }
            }

            if (newHeight < min)
            {
                newHeight = min;
            }

            if (this.Height != newHeight)
            {
                this.MinHeight = newHeight;
                this.Height = newHeight;
            }
        }
	}
}
