/*
 * Modal picker that lists FormulaObject rows in a grid and reports the chosen row through
 * SelectedObject once the dialog closes with DialogResult true. FormulaObject pairs the display
 * Name with the Value text to insert.
 */
using System.Collections.Generic;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration
{
    /// <summary>
    /// Interaction logic for ExportFormulaHelpForm.xaml
    /// </summary>
    public partial class ExportFormulaHelpForm : Window
    {
        public ExportFormulaHelpForm(string objectName, List<FormulaObject> objects)
        {
            InitializeComponent();

            // The XAML title acts as a format string, with the caller's object name, such as
            // "Units", filling its placeholder.
            Title = string.Format(Title, objectName);
            dgObjects.ItemsSource = objects;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        public FormulaObject SelectedObject
        {
            get
            {
                // Returns null when no row is selected or when the selected value is not a
                // FormulaObject.
                if (dgObjects.SelectedValue == null) return null;
                else return dgObjects.SelectedValue as FormulaObject;
            }
        }
    }

    public class FormulaObject
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
