/*
 * An empty public class with no members, state or behavior.
 */
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

public class VisualTreeHelpers
{
}
