/*
 * Shows a modal picker: FormulaObject rows fill a grid, OK or Cancel sets DialogResult and closes,
 * and the caller reads SelectedObject after ShowDialog returns true.
 */
using System.Collections.Generic;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

/// <summary>
/// Interaction logic for ExportFormulaHelpForm.xaml
/// </summary>
public partial class ExportFormulaHelpForm
{
    public ExportFormulaHelpForm( string objectName, List<FormulaObject> objects )
    {
        InitializeComponent();
        // The XAML title serves as the format string, so any {0} placeholder in it receives
        // objectName, such as "Parameters".
        Title               = string.Format( Title, objectName );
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

    public FormulaObject SelectedObject
    {
        get
        {
            // Returns null when nothing is selected, so callers must check before reading Value.
            if (dgObjects.SelectedValue is FormulaObject) return dgObjects.SelectedValue as FormulaObject;
            return null;
        }
    }
}
