using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using AlviRia.Sigma.Utilities;
using AlviRia.Sigma.Core.Interfaces;

namespace AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration
{
    /// <summary>
    /// Define how to export quantity field object quantities
    /// </summary>
    public enum ExportAdjacentElementQuantityFields
    {
        /// <summary>
        /// Undefined is the default value, meaning no quantity field has been chosen yet.
        /// </summary>
        Undefined,
        Length,
        Area
    }

    /// <summary>
    /// Define in what units the Exported material exports in
    /// </summary>
    public enum ExportUnits
    {
        /// <summary>
        /// Default is the zero value, so an unset unit falls back to it rather than to a real unit.
        /// </summary>
        Default,

        Pcs,

        Formula,

        /// <summary>
        /// Metric and imperial units are grouped by dimension: length, area, then volume.
        /// </summary>
        mm,
        mm2,
        mm3,

        m,
        m2,
        m3,

        Feet,
        SquareFeet,
        CubicFeet,
        CubicYards,
    }

    /// <summary>
    /// Undefined is the zero value, so a new grouping has no parameter until one is assigned.
    /// </summary>
    public enum GroupByParameterType
    {
        Undefined,
        Level,
        Category,
        Family,
        Group,
        ObjectType,
        PhaseCreated,
        PhaseDemolished,
        NamedParameter,
        FixedText,
        ContainsNumber,
        RegEx,
        RegExAdv
    }
}
