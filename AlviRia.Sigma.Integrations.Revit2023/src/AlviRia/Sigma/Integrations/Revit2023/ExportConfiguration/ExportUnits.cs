/*
 * Units an exported quantity can be given in: metric or imperial units, a piece count, a formula,
 * or Default.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration
{
    public enum ExportUnits
    {
        Default,
        Pcs,
        Formula,
        mm,
        mm2,
        mm3,
        m,
        m2,
        m3,
        Feet,
        SquareFeet,
        CubicFeet,
        CubicYards
    }
}
