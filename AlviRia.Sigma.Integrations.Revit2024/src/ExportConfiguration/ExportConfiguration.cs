/*
 * Declares the enums an export configuration uses for units, grouping, adjacent-element and
 * material quantity fields, and the outcomes of a formula check.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Utilities;

namespace AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration
{
    /// <summary>
    /// Each unit has an explicit number, so the values stay the same if members are reordered;
    /// Default is 0, the value an unset field holds.
    /// </summary>
    public enum ExportUnits
    {
        Default = 0,
        Pcs = 1,
        Formula = 2,
        mm = 3,
        mm2 = 4,
        mm3 = 5,
        m = 6,
        m2 = 7,
        m3 = 8,
        Feet = 9,
        SquareFeet = 10,
        CubicFeet = 11,
        CubicYards = 12,
    }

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

    public enum ExportAdjacentElementQuantityFields
    {
        Undefined = 0,
        Length = 1,
        Area = 2,
    }

    public enum ExportMaterialQuantityFields
    {
        Undefined = 0,
        Area = 1,
        Volume = 2,
    }
    /// <summary>
    /// IsValid takes the implicit value 0, and each later member names one kind of formula failure.
    /// </summary>
    public enum ExportFormulaResult
    {
        IsValid,
        SyntaxError,
        InvalidUnit,
        UnknownParameter,
        MissingParameter,
        MissingOperator,
        DifferentUnits,
    }
}
