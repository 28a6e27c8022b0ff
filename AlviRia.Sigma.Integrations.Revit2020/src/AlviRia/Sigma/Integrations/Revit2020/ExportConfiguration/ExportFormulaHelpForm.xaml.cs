/*
 * A modal picker that shows a list of FormulaObject rows in a data grid and returns the selected
 * row. Callers read SelectedObject after ShowDialog returns true. FormulaObject pairs a display
 * Name with the Value that is actually used, such as a parameter name put into a formula.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration
{
    /// <summary>
    /// Interaction logic for ExportFormulaHelpForm.xaml
    /// </summary>
    public partial class ExportFormulaHelpForm : Window
    {
        public ExportFormulaHelpForm(string objectName, List<FormulaObject> objects)
        {
            InitializeComponent();
            // The Title set in XAML serves as a format string, with objectName filling its {0}.
            Title = String.Format(Title, objectName);
            dgObjects.ItemsSource = objects;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public FormulaObject SelectedObject
        {
            get 
            {
                if (dgObjects.SelectedValue == null) return null;

                // Null both when nothing is selected and when the selected value is not a
                // FormulaObject.
                return dgObjects.SelectedValue as FormulaObject;
            }
        }

    }

    public class FormulaObject
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
