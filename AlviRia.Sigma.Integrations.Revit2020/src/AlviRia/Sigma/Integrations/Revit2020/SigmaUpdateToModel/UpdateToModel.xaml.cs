using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Reflection;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaUpdateToModel
{
    /// <summary>
    /// Interaction logic for UpdateToModel.xaml
    /// </summary>
    public partial class UpdateToModel : Window
    {
        /// <summary>
        /// user's repsonse.
        /// </summary>
        public string selection = "";

        /// <summary>
        /// Window constructor.
        /// </summary>
        /// <param name="filepath"></param>
        public UpdateToModel(string filepath)
        {
            // selection stays empty if the window is closed by its title bar; otherwise it is
            // update, overwrite or cancel.
            selection = "";
            InitializeComponent();
            this.pathToFile.Text = filepath;
            string codeBase = Assembly.GetExecutingAssembly().Location;
            // The image is loaded from an Images folder next to the plugin assembly.
            exportSigmaImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.GetDirectoryName(codeBase) + @"\Images\ImportFromSigma.png", UriKind.Absolute));
        }

        /// <summary>
        /// User closes the window and selects "Update" choice.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void SigmaUpdateModel_UpdateSelected(object sender, EventArgs e)
        {
            // The caller reads the selection string after the window closes, so these exact
            // lowercase values matter.
            selection = "update";
            Close();
        }

        /// <summary>
        /// User closes the window and selects "Replace" choice.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void SigmaTypeCoding_OverWriteSelected(object sender, EventArgs e)
        {
            // The Replace button stores the value overwrite.
            selection = "overwrite";
            Close();
        }

        /// <summary>
        ///  User closes the window and selects "Cancel" choice.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void SigmaTypeCoding_CancelSelected(object sender, EventArgs e)
        {
            // Cancel and Escape both lead here, since the Cancel button is also the IsCancel
            // button.
            selection = "cancel";
            Close();
        }
    }
}
