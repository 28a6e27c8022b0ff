/*
 * Default is 0, then Pcs and Formula, then millimetre, metre and feet groups of length, area and
 * volume, then CubicYards.
 */
namespace AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration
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
