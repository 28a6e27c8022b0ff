/*
 * Selects length or area as the adjacent-element export quantity; Undefined is the default.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration
{
    public enum ExportAdjacentElementQuantityFields
    {
        Undefined,
        Length,
        Area
    }
}
