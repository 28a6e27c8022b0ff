/*
 * Selects area or volume as the exported material quantity; Undefined is the default.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration
{
    public enum ExportMaterialQuantityFields
    {
        Undefined,
        Area,
        Volume
    }
}
