/*
 * Picks which quantity, length or area, is exported for adjacent elements; Undefined, value 0, is
 * the default.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration
{
    public enum ExportAdjacentElementQuantityFields
    {
        Undefined,
        Length,
        Area
    }
}
