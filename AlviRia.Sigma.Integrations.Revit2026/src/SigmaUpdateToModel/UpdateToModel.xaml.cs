/*
 * Shows a file path and an image, then records which of three buttons the user pressed in the
 * public selection field ("update", "overwrite" or "cancel") before closing. Callers read
 * selection once the window has closed. The image is loaded from an Images folder beside the
 * executing assembly.
 */
#pragma warning disable CS1591

using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaUpdateToModel
{
  public partial class UpdateToModel
  {
    /// <summary>
    /// Stays empty if the window is closed any other way, so callers must treat an empty value as
    /// no choice.
    /// </summary>
    public string selection = "";

    public UpdateToModel(string filepath)
    {
      selection = "";
      InitializeComponent();
      pathToFile.Text = filepath;

      var assemblyPath = Assembly.GetExecutingAssembly().Location;
      exportSigmaImage.Source = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyPath) + @"\Images\ImportFromSigma.png", UriKind.Absolute));

    }

    private void SigmaUpdateModel_UpdateSelected(object sender, EventArgs e)
    {
        selection = "update";
        Close();
    }

    private void SigmaTypeCoding_OverWriteSelected(object sender, EventArgs e)
    {
        selection = "overwrite";
        Close();
    }

    private void SigmaTypeCoding_CancelSelected(object sender, EventArgs e)
    {
        selection = "cancel";
        Close();
    }
  }
}
