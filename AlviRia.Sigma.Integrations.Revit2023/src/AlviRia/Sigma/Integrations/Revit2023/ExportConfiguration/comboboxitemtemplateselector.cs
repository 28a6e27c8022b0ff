/*
 * Picks the ComboBox item template by where the item is shown. Items rendered inside a
 * ComboBoxItem in the open list get DropDownTemplate; the selection box, which has no such parent,
 * gets SelectedTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration
{
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropDownTemplate { get; set; }
        public DataTemplate SelectedTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return VisualTreeHelpers.GetVisualParent<ComboBoxItem>(container) != null ? DropDownTemplate : SelectedTemplate;
        }
    }
}
