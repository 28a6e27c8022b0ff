/*
 * Code-behind for a XAML window whose cancel handler and Dispose both simply close it.
 */
namespace AlviRia.Sigma.Integrations.Revit2021.Grouping {
    public partial class Advanced : System.IDisposable {
        internal Advanced() {
            InitializeComponent();
        }

        private void Cancel_OnClick(object sender, System.Windows.RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Lets a using block close the window when the block exits.
        /// </summary>
        public void Dispose() {
            Close();
        }
    }
}
