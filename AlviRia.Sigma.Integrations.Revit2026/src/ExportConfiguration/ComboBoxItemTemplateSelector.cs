/*
 * Gives a combo box two item looks: DropDownTemplate when a ComboBoxItem visual parent is found
 * for the container, else SelectedTemplate for the closed selection box.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

public class ComboBoxItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate DropDownTemplate { get; set; }
    public DataTemplate SelectedTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        return VisualTreeHelpers.GetVisualParent<ComboBoxItem>( container ) != null ? DropDownTemplate : SelectedTemplate;
    }
}
