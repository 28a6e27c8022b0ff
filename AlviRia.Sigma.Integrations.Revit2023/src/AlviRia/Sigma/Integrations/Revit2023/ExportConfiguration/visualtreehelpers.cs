/*
 * Walks up the visual tree from the given object, including the object itself. It returns the
 * first ancestor of type T, or null if the input is not a DependencyObject or no ancestor matches.
 */
using System.Windows;
using System.Windows.Media;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    public class VisualTreeHelpers
    {
        public static T GetVisualParent<T>(object childObject) where T : Visual
        {
            DependencyObject child = childObject as DependencyObject;
            while ((child != null) && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }
            return child as T;
        }
    }
}
