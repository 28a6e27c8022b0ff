/*
 * Chooses Area or Volume; Undefined is 0 and is the default.
 */
namespace AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration
{
    public enum ExportMaterialQuantityFields
    {
        Undefined,
        Area,
        Volume
    }
}
