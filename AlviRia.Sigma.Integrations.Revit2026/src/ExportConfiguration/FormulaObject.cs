/*
 * Pairs a display name with a stored value for list items.
 */
namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

public class FormulaObject
{
    public string Name { get; set; }
    public string Value { get; set; }
}
