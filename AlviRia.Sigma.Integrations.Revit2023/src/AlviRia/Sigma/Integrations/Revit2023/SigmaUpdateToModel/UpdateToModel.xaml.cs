/*
 * Shows a file path and an image loaded from an Images folder next to the executing assembly. It
 * records which of three buttons the user pressed as a string in a public field, then closes the
 * window.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaUpdateToModel
{
	public partial class UpdateToModel
	{
		/// <summary>
		/// Set to "update", "overwrite" or "cancel" by the button handlers. It stays empty if the
		/// window is closed any other way, so callers should treat empty as no choice.
		/// </summary>
		public string selection = "";
		public UpdateToModel(string filepath)
		{
			this.selection = "";
			this.InitializeComponent();
			this.pathToFile.Text = filepath;
			var path = Assembly.GetExecutingAssembly().Location;
			this.exportSigmaImage.Source = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\ImportFromSigma.png", UriKind.Absolute));
		}

		private void SigmaUpdateModel_UpdateSelected(object sender, EventArgs e)
		{
			this.selection = "update";
			Close();
		}

		private void SigmaTypeCoding_OverWriteSelected(object sender, EventArgs e)
		{
			this.selection = "overwrite";
			Close();
		}

		private void SigmaTypeCoding_CancelSelected(object sender, EventArgs e)
		{
			this.selection = "cancel";
			Close();
		}
	}
}
