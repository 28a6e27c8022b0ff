/*
 * Picks the item template for a combo box: when the container is, or sits below, a ComboBoxItem in
 * the visual tree, the item is drawn in the open list and gets DropDownTemplate; otherwise it is
 * the closed box's content and gets SelectedTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration
{
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropDownTemplate { get; set; }

        public DataTemplate SelectedTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ComboBoxItem parent = VisualTreeHelpers.GetVisualParent<ComboBoxItem>(container);
            if (parent != null)
            {
                return DropDownTemplate;
            }
            return SelectedTemplate;
        }
    }

    public class VisualTreeHelpers
    {
        /// <summary>
        /// Starts at the object itself and climbs VisualTreeHelper parents; it returns null for an
        /// object that is not a DependencyObject, or when it reaches the root without finding a T.
        /// </summary>
        public static T GetVisualParent<T>(object childObject) where T : Visual
        {
            DependencyObject child = childObject as DependencyObject;
            while ((child != null) && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }
            return (child as T);
        }
    }
}
