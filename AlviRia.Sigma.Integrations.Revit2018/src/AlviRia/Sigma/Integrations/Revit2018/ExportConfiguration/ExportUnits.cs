/*
 * Export units: default, pieces, formula, or metric and imperial length, area and volume.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration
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
