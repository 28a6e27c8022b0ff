/*
 * Modal picker that shows FormulaObject entries in a grid and reports the selected one. The XAML
 * title serves as a format string with objectName as its argument. OK closes with DialogResult
 * true and Cancel with false. ExportFormulaForm reads SelectedObject only after true.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration
{
    /// <summary>
    /// Interaction logic for ExportFormulaHelpForm.xaml
    /// </summary>
    public partial class ExportFormulaHelpForm : Window
    {
        public ExportFormulaHelpForm(string objectName, List<FormulaObject> objects)

        {
            InitializeComponent();
            Title = String.Format(Title, objectName);
            this.dgObjects.ItemsSource = objects;
        }

        #region Event Handlers

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        #endregion Event Handlers

        #region Properties

        public FormulaObject SelectedObject
        {
            // Null when nothing is selected or the selected value is not a FormulaObject.
            get { return (this.dgObjects.SelectedValue == null ? null : this.dgObjects.SelectedValue as FormulaObject); }
        }

        #endregion Properties
    }
}
