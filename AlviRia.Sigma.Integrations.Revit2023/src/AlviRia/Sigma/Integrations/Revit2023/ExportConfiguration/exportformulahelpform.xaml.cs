/*
 * A modal picker that lists FormulaObject rows in a grid. After it closes with a true result,
 * SelectedObject holds the chosen row.
 */
using System.Collections.Generic;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration
{
    /// <summary>
    /// Interaction logic for ExportFormulaHelpForm.xaml
    /// </summary>
    public partial class ExportFormulaHelpForm
    {
        public ExportFormulaHelpForm(string objectName, List<FormulaObject> objects)
        {
            InitializeComponent();

            // The window's title is used as a format string, with objectName filling its {0}
            // placeholder.
            Title = string.Format(Title, objectName);
            dgObjects.ItemsSource = objects;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// This is null when no row is selected or when the selected value is not a FormulaObject.
        /// </summary>
        public FormulaObject SelectedObject => dgObjects.SelectedValue == null ? null : dgObjects.SelectedValue as FormulaObject;
    }
}
