// Stand-in for the Revit API (Autodesk.Revit.DB): unit, spec and group identifiers, the older unit
// enums, and the label and catalogue look-ups on them.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId
    {
        internal ForgeTypeId() : this("") { }
        /// <summary>
        /// TypeIds in this stub are short strings such as "unit:meters"; Revit's identifiers are
        /// longer, versioned strings, so a TypeId taken from one will not equal the other's.
        /// </summary>
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }

        public string TypeId { get; }

        public override bool Equals(object obj) => obj is ForgeTypeId other && other.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;

        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId General { get; } = new ForgeTypeId("unit:general");
        public static ForgeTypeId Custom { get; } = new ForgeTypeId("unit:custom");
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("unit:feet");
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("unit:meters");
        public static ForgeTypeId Centimeters { get; } = new ForgeTypeId("unit:centimeters");
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("unit:millimeters");
        public static ForgeTypeId SquareFeet { get; } = new ForgeTypeId("unit:squareFeet");
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("unit:squareMeters");
        public static ForgeTypeId SquareCentimeters { get; } = new ForgeTypeId("unit:squareCentimeters");
        public static ForgeTypeId SquareMillimeters { get; } = new ForgeTypeId("unit:squareMillimeters");
        public static ForgeTypeId CubicFeet { get; } = new ForgeTypeId("unit:cubicFeet");
        public static ForgeTypeId CubicMeters { get; } = new ForgeTypeId("unit:cubicMeters");
        public static ForgeTypeId CubicCentimeters { get; } = new ForgeTypeId("unit:cubicCentimeters");
        public static ForgeTypeId CubicMillimeters { get; } = new ForgeTypeId("unit:cubicMillimeters");
        public static ForgeTypeId CubicYards { get; } = new ForgeTypeId("unit:cubicYards");
        /// <summary>
        /// Internal here, unlike Revit, where UnitTypeId.Kilograms is public.
        /// </summary>
        internal static ForgeTypeId Kilograms { get; } = new ForgeTypeId("unit:kilograms");
        public static ForgeTypeId Degrees { get; } = new ForgeTypeId("unit:degrees");
        public static ForgeTypeId SlopeDegrees { get; } = new ForgeTypeId("unit:slopeDegrees");
        internal static ForgeTypeId Currency { get; } = new ForgeTypeId("unit:currency");
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("spec:length");
        public static ForgeTypeId Area { get; } = new ForgeTypeId("spec:area");
        public static ForgeTypeId Volume { get; } = new ForgeTypeId("spec:volume");
        public static ForgeTypeId Mass { get; } = new ForgeTypeId("spec:mass");
        /// <summary>
        /// Internal here, unlike Revit, where SpecTypeId.Angle is public.
        /// </summary>
        internal static ForgeTypeId Angle { get; } = new ForgeTypeId("spec:angle");
        public static ForgeTypeId Number { get; } = new ForgeTypeId("spec:number");
        public static ForgeTypeId Currency { get; } = new ForgeTypeId("spec:currency");
        public static ForgeTypeId PipeSize { get; } = new ForgeTypeId("spec:pipeSize");
        public static ForgeTypeId PipeDimension { get; } = new ForgeTypeId("spec:pipeDimension");

        public static class String { public static ForgeTypeId Text { get; } = new ForgeTypeId("spec:text"); }
        public static class Int { public static ForgeTypeId Integer { get; } = new ForgeTypeId("spec:integer"); }
        public static class Boolean { public static ForgeTypeId YesNo { get; } = new ForgeTypeId("spec:yesNo"); }
        /// <summary>
        /// Internal here, unlike Revit, where SpecTypeId.Reference is public.
        /// </summary>
        internal static class Reference { public static ForgeTypeId Material { get; } = new ForgeTypeId("spec:material"); }
    }

    /// <summary>
    /// Internal here, unlike Revit, where GroupTypeId is a public class.
    /// </summary>
    internal static class GroupTypeId
    {
        public static ForgeTypeId Data { get; } = new ForgeTypeId("group:data");
    }

    public enum DisplayUnitType
    {
        DUT_UNDEFINED = -2, DUT_CUSTOM = -1, DUT_GENERAL = 0,
        DUT_DECIMAL_FEET, DUT_METERS, DUT_CENTIMETERS, DUT_MILLIMETERS,
        DUT_SQUARE_FEET, DUT_SQUARE_METERS, DUT_SQUARE_CENTIMETERS, DUT_SQUARE_MILLIMETERS,
        DUT_CUBIC_FEET, DUT_CUBIC_METERS, DUT_CUBIC_CENTIMETERS, DUT_CUBIC_MILLIMETERS, DUT_CUBIC_YARDS,
        DUT_KILOGRAMS_MASS, DUT_DECIMAL_DEGREES, DUT_SLOPE_DEGREES, DUT_CURRENCY
    }

    public enum ParameterType
    {
        Invalid = 0, Text, Integer, Number, Length, Area, Volume, Angle, Material, YesNo, Currency,
        Mass, MassDensity, ForcePerLength, FlowDensity, ElectricCurrent, PipeSize
    }

    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = 0 }

    /// <summary>The stand-in's table of units and specs: each id with its older enum value (and a unit's label).</summary>
    internal static class UnitTable
    {
        internal static readonly (ForgeTypeId Id, DisplayUnitType Dut, string Label, string Catalog)[] Units =
        {
            (UnitTypeId.General, DisplayUnitType.DUT_GENERAL, "General", "GENERAL"),
            (UnitTypeId.Custom, DisplayUnitType.DUT_CUSTOM, "Custom", "CUSTOM"),
            (UnitTypeId.Feet, DisplayUnitType.DUT_DECIMAL_FEET, "Feet", "FEET"),
            (UnitTypeId.Meters, DisplayUnitType.DUT_METERS, "Meters", "METERS"),
            (UnitTypeId.Centimeters, DisplayUnitType.DUT_CENTIMETERS, "Centimeters", "CENTIMETERS"),
            (UnitTypeId.Millimeters, DisplayUnitType.DUT_MILLIMETERS, "Millimeters", "MILLIMETERS"),
            (UnitTypeId.SquareFeet, DisplayUnitType.DUT_SQUARE_FEET, "Square feet", "SQUARE_FEET"),
            (UnitTypeId.SquareMeters, DisplayUnitType.DUT_SQUARE_METERS, "Square meters", "SQUARE_METERS"),
            (UnitTypeId.SquareCentimeters, DisplayUnitType.DUT_SQUARE_CENTIMETERS, "Square centimeters", "SQUARE_CENTIMETERS"),
            (UnitTypeId.SquareMillimeters, DisplayUnitType.DUT_SQUARE_MILLIMETERS, "Square millimeters", "SQUARE_MILLIMETERS"),
            (UnitTypeId.CubicFeet, DisplayUnitType.DUT_CUBIC_FEET, "Cubic feet", "CUBIC_FEET"),
            (UnitTypeId.CubicMeters, DisplayUnitType.DUT_CUBIC_METERS, "Cubic meters", "CUBIC_METERS"),
            (UnitTypeId.CubicCentimeters, DisplayUnitType.DUT_CUBIC_CENTIMETERS, "Cubic centimeters", "CUBIC_CENTIMETERS"),
            (UnitTypeId.CubicMillimeters, DisplayUnitType.DUT_CUBIC_MILLIMETERS, "Cubic millimeters", "CUBIC_MILLIMETERS"),
            (UnitTypeId.CubicYards, DisplayUnitType.DUT_CUBIC_YARDS, "Cubic yards", "CUBIC_YARDS"),
            (UnitTypeId.Kilograms, DisplayUnitType.DUT_KILOGRAMS_MASS, "Kilograms", "KILOGRAMS"),
            (UnitTypeId.Degrees, DisplayUnitType.DUT_DECIMAL_DEGREES, "Degrees", "DEGREES"),
            (UnitTypeId.SlopeDegrees, DisplayUnitType.DUT_SLOPE_DEGREES, "Slope degrees", "SLOPE_DEGREES"),
            (UnitTypeId.Currency, DisplayUnitType.DUT_CURRENCY, "Currency", "CURRENCY"),
        };

        internal static readonly (ForgeTypeId Id, ParameterType Type)[] Specs =
        {
            (SpecTypeId.String.Text, ParameterType.Text), (SpecTypeId.Int.Integer, ParameterType.Integer),
            (SpecTypeId.Number, ParameterType.Number), (SpecTypeId.Length, ParameterType.Length),
            (SpecTypeId.Area, ParameterType.Area), (SpecTypeId.Volume, ParameterType.Volume),
            (SpecTypeId.Angle, ParameterType.Angle), (SpecTypeId.Mass, ParameterType.Mass),
            (SpecTypeId.Currency, ParameterType.Currency), (SpecTypeId.Boolean.YesNo, ParameterType.YesNo),
            (SpecTypeId.Reference.Material, ParameterType.Material), (SpecTypeId.PipeSize, ParameterType.PipeSize),
            (SpecTypeId.PipeDimension, ParameterType.Length),
        };

        internal static ForgeTypeId ToUnit(DisplayUnitType dut) => Units.FirstOrDefault(u => u.Dut == dut).Id ?? new ForgeTypeId();

        internal static ParameterType ToParameterType(ForgeTypeId spec) => Specs.FirstOrDefault(s => s.Id == spec).Type;

        /// <summary>Display units per internal unit (foot, square foot, cubic foot); 1 for units without scale.</summary>
        internal static double Factor(ForgeTypeId unit)
        {
            const double m = 0.3048;
            if (unit == UnitTypeId.Meters) return m;
            if (unit == UnitTypeId.Centimeters) return m * 100;
            if (unit == UnitTypeId.Millimeters) return m * 1000;
            if (unit == UnitTypeId.SquareMeters) return m * m;
            if (unit == UnitTypeId.SquareCentimeters) return m * m * 1e4;
            if (unit == UnitTypeId.SquareMillimeters) return m * m * 1e6;
            if (unit == UnitTypeId.CubicMeters) return m * m * m;
            if (unit == UnitTypeId.CubicCentimeters) return m * m * m * 1e6;
            if (unit == UnitTypeId.CubicMillimeters) return m * m * m * 1e9;
            if (unit == UnitTypeId.CubicYards) return 1.0 / 27.0;
            return 1.0;
        }

        /// <summary>The symbol shown after a value, and read after a number in a model file.</summary>
        internal static readonly (ForgeTypeId Unit, ForgeTypeId Spec, string Symbol)[] Symbols =
        {
            (UnitTypeId.Feet, SpecTypeId.Length, "ft"), (UnitTypeId.Meters, SpecTypeId.Length, "m"),
            (UnitTypeId.Centimeters, SpecTypeId.Length, "cm"), (UnitTypeId.Millimeters, SpecTypeId.Length, "mm"),
            (UnitTypeId.SquareFeet, SpecTypeId.Area, "ft2"), (UnitTypeId.SquareMeters, SpecTypeId.Area, "m2"),
            (UnitTypeId.SquareCentimeters, SpecTypeId.Area, "cm2"), (UnitTypeId.SquareMillimeters, SpecTypeId.Area, "mm2"),
            (UnitTypeId.CubicFeet, SpecTypeId.Volume, "ft3"), (UnitTypeId.CubicMeters, SpecTypeId.Volume, "m3"),
            (UnitTypeId.CubicCentimeters, SpecTypeId.Volume, "cm3"), (UnitTypeId.CubicMillimeters, SpecTypeId.Volume, "mm3"),
            (UnitTypeId.CubicYards, SpecTypeId.Volume, "yd3"), (UnitTypeId.Kilograms, SpecTypeId.Mass, "kg"),
            (UnitTypeId.Degrees, SpecTypeId.Angle, "deg"),
        };

        internal static string Symbol(ForgeTypeId unit) => Symbols.FirstOrDefault(s => s.Unit == unit).Symbol ?? "";

        /// <summary>The unit a spec shows in when the document's units say nothing else (metric).</summary>
        internal static readonly Dictionary<ForgeTypeId, ForgeTypeId> DefaultUnits = new Dictionary<ForgeTypeId, ForgeTypeId>
        {
            { SpecTypeId.Length, UnitTypeId.Meters },
            { SpecTypeId.Area, UnitTypeId.SquareMeters },
            { SpecTypeId.Volume, UnitTypeId.CubicMeters },
            { SpecTypeId.Angle, UnitTypeId.Degrees },
            { SpecTypeId.Mass, UnitTypeId.Kilograms },
            { SpecTypeId.Currency, UnitTypeId.Currency },
            { SpecTypeId.Number, UnitTypeId.General },
            { SpecTypeId.PipeSize, UnitTypeId.Millimeters },
            { SpecTypeId.PipeDimension, UnitTypeId.Millimeters },
        };
    }

    public static class UnitUtils
    {
        /// <summary>
        /// Internal here, though Revit's UnitUtils.ConvertFromInternalUnits and
        /// ConvertToInternalUnits are public.
        /// </summary>
        internal static double ConvertFromInternalUnits(double value, ForgeTypeId unit) =>
            unit == UnitTypeId.Degrees || unit == UnitTypeId.SlopeDegrees ? value * 180.0 / System.Math.PI : value * UnitTable.Factor(unit);
        internal static double ConvertToInternalUnits(double value, ForgeTypeId unit) =>
            unit == UnitTypeId.Degrees || unit == UnitTypeId.SlopeDegrees ? value * System.Math.PI / 180.0 : value / UnitTable.Factor(unit);
        public static string GetTypeCatalogStringForUnit(ForgeTypeId unit) => UnitTable.Units.FirstOrDefault(u => u.Id == unit).Catalog ?? "";
        /// <summary>
        /// Gives only the 19 units of this stub's table, while Revit's GetAllUnits lists every unit
        /// the product defines, many more than these.
        /// </summary>
        public static IList<ForgeTypeId> GetAllUnits() => UnitTable.Units.Select(u => u.Id).ToList();
        public static ForgeTypeId GetUnitTypeId(DisplayUnitType displayUnitType) => UnitTable.ToUnit(displayUnitType);
        public static bool IsMeasurableSpec(ForgeTypeId spec) => UnitTable.DefaultUnits.ContainsKey(spec);
    }

    public static class LabelUtils
    {
        public static string GetLabelForUnit(ForgeTypeId unit) => UnitTable.Units.FirstOrDefault(u => u.Id == unit).Label ?? "";
        public static string GetLabelForGroup(ForgeTypeId group) => group == GroupTypeId.Data ? "Data" : "";
        public static string GetLabelFor(BuiltInParameterGroup group) => group == BuiltInParameterGroup.PG_DATA ? "Data" : "";
        public static string GetLabelFor(BuiltInParameter parameter) => BuiltInParameterLabels.Get(parameter);
        public static string GetLabelFor(BuiltInCategory category) => BuiltInCategoryLabels.Get(category);
    }

    /// <summary>
    /// Holds only a unit; Revit's FormatOptions also carries accuracy, rounding and symbol
    /// settings, which this stub lacks.
    /// </summary>
    public class FormatOptions
    {
        private readonly ForgeTypeId _unit;
        internal FormatOptions(ForgeTypeId unitTypeId) { _unit = unitTypeId; }
        public ForgeTypeId GetUnitTypeId() => _unit;
    }

    /// <summary>The document's display units: one unit per spec.</summary>
    public class Units
    {
        /// <summary>
        /// Every instance starts from the metric defaults; Revit's Units is built for a chosen unit
        /// system, imperial or metric.
        /// </summary>
        private readonly Dictionary<ForgeTypeId, ForgeTypeId> _units = new Dictionary<ForgeTypeId, ForgeTypeId>(UnitTable.DefaultUnits);

        /// <summary>
        /// A spec with no entry, such as text or yes/no, gets General here, while Revit's
        /// GetFormatOptions throws ArgumentException for a spec that is not measurable.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            new FormatOptions(_units.TryGetValue(specTypeId, out var unit) ? unit : UnitTypeId.General);

        /// <summary>
        /// Internal and unchecked here: any spec is stored and only the options' unit is kept,
        /// unlike Revit's public SetFormatOptions, which rejects a spec that is not measurable.
        /// </summary>
        internal void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options) { _units[specTypeId] = options.GetUnitTypeId(); }
    }
}
