/*
 * Chooses Length or Area; Undefined is 0, so an unset field reads Undefined.
 */
namespace AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration
{
    public enum ExportAdjacentElementQuantityFields
    {
        Undefined,
        Length,
        Area
    }
}
