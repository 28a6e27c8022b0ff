/*
 * Lets the user choose an optional Sigma project library (.sli) file, stored in the shared
 * WizardData config. The library label and path are visible only while a file name is set. Next
 * moves to page 5 with the same data.
 */
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard
{
	/// <summary>
	/// Interaction logic for WizardPage4.xaml
	/// </summary>
	public partial class WizardPage4
	{
		#region Constructors
		public WizardPage4(WizardData wizardData)
		{
			this.InitializeComponent();

			this.DataContext = wizardData;
		}
		#endregion

		#region Event Handlers
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			this.AdjustVisibility();
		}
		#endregion

		/// <summary>
		/// Hidden, unlike Collapsed, keeps the layout space reserved, so the page does not shift
		/// when the path appears or disappears.
		/// </summary>
		private void AdjustVisibility()
		{
			var wizardData = (WizardData)this.DataContext;
			if (!string.IsNullOrEmpty(wizardData.Config.LibraryFileName))
			{
				this.libraryLabel.Visibility = Visibility.Visible;
				this.libraryFileName.Visibility = Visibility.Visible;
				this.libraryFileName.Text = wizardData.Config.LibraryFileName;
			}
			else
			{
				this.libraryLabel.Visibility = Visibility.Hidden;
				this.libraryFileName.Visibility = Visibility.Hidden;
			}
		}

		private void CreateLibraryButton_Click(object sender, RoutedEventArgs e)
		{
			var wizardData = (WizardData)this.DataContext;
			string libFile;
			if (!string.IsNullOrEmpty(wizardData.Config.LibraryFileName))
			{
				libFile = wizardData.Config.LibraryFileName;
			}
			else
			{
				// Without a saved library, proposes the Revit file's path with .rvt replaced by
				// .sli; for example, C:\p\a.rvt becomes C:\p\a.sli.
				libFile = wizardData.RevitFileName.Replace(".rvt", ".sli");
			}
			var dlg = new SaveFileDialog
			{
				Title = "Specify Sigma Project Library",
				DefaultExt = ".sli",
				InitialDirectory = Path.GetDirectoryName(libFile),
				FileName = Path.GetFileName(libFile),
				Filter = "Sigma Libraries (.sli)|*.sli"
			};
			var result = dlg.ShowDialog();
			if (result == true)
			{
				wizardData.Config.LibraryFileName = dlg.FileName;
			}
			else
			{
				// Cancelling clears any library chosen earlier, so the label and path are hidden
				// afterwards.
				wizardData.Config.LibraryFileName = null;
			}
			this.AdjustVisibility();
		}

		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			var page = new WizardPage5((WizardData)this.DataContext);
			this.NavigationService.Navigate(page);
		}
	}
}
