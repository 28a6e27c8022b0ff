// Stand-in for the Revit API (Autodesk.Revit.DB): parameters with their definition, storage type and
// value. Doubles are held in internal units (feet, square feet, cubic feet, radians) and shown in the
// document's display units.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None = 0, Integer, Double, String, ElementId }

    /// <summary>A parameter definition; the stand-in puts every parameter in the Data group.</summary>
    public abstract class Definition
    {
        private readonly ForgeTypeId _spec;

        protected Definition(string name, ForgeTypeId spec)
        {
            Name = name;
            _spec = spec ?? SpecTypeId.String.Text;
        }

        public string Name { get; }
        public ForgeTypeId GetDataType() => _spec;
        public ForgeTypeId GetGroupTypeId() => GroupTypeId.Data;
        public ParameterType ParameterType => UnitTable.ToParameterType(_spec);
        public BuiltInParameterGroup ParameterGroup => BuiltInParameterGroup.PG_DATA;

        internal StorageType StorageType =>
            _spec == SpecTypeId.String.Text ? StorageType.String
            : _spec == SpecTypeId.Int.Integer || _spec == SpecTypeId.Boolean.YesNo ? StorageType.Integer
            : _spec == SpecTypeId.Reference.Material ? StorageType.ElementId
            : StorageType.Double;
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId spec, BuiltInParameter? builtInParameter = null)
            : base(name, spec) { BuiltInParameter = builtInParameter; }

        internal BuiltInParameter? BuiltInParameter { get; }
    }

    internal class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ForgeTypeId spec) : base(name, spec) { }
    }

    public class Parameter
    {
        private static long _nextId = 1;
        private object _value;

        internal Parameter(Element element, Definition definition, object value, bool isReadOnly)
        {
            Element = element;
            Definition = definition;
            IsReadOnly = isReadOnly;
            // Every parameter takes the next number from one counter shared by all documents, so
            // the same definition on two elements gets two ids. In Revit the id comes from the
            // parameter's definition and is negative for built-in parameters.
            Id = new ElementId(_nextId++);
            _value = value;
        }

        public Definition Definition { get; }
        public Element Element { get; }
        public ElementId Id { get; }
        public bool IsReadOnly { get; }
        public StorageType StorageType => Definition.StorageType;
        public bool HasValue => _value != null;

        public double AsDouble() => _value is double d ? d : _value is int i ? i : 0.0;
        public int AsInteger() => _value is int i ? i : 0;
        public string AsString() => StorageType == StorageType.String ? _value as string : null;
        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;

        public ForgeTypeId GetUnitTypeId()
        {
            if (StorageType != StorageType.Double) throw new InvalidOperationException("The parameter has no unit.");
            var units = Element?.Document?.GetUnits() ?? new Units();
            return units.GetFormatOptions(Definition.GetDataType()).GetUnitTypeId();
        }

        /// <summary>The value as the user sees it: doubles in the display unit with its symbol.</summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.String: return _value as string;
                case StorageType.Integer:
                    return Definition.GetDataType() == SpecTypeId.Boolean.YesNo ? (AsInteger() != 0 ? "Yes" : "No") : AsInteger().ToString(CultureInfo.CurrentCulture);
                case StorageType.ElementId:
                    return Element?.Document?.GetElement(AsElementId())?.Name ?? "<None>";
                default:
                    if (_value == null) return null;
                    var unit = GetUnitTypeId();
                    var symbol = UnitTable.Symbol(unit);
                    // Doubles get at most three decimals in the current culture, whatever accuracy
                    // the format options hold, whereas Revit rounds to the document's format
                    // settings.
                    return UnitUtils.ConvertFromInternalUnits(AsDouble(), unit).ToString("0.###", CultureInfo.CurrentCulture) + (symbol.Length > 0 ? " " + symbol : "");
            }
        }

        public bool Set(double value) => StorageType == StorageType.Double && Assign(value);
        public bool Set(int value) => (StorageType == StorageType.Integer && Assign(value)) || (StorageType == StorageType.Double && Assign((double)value));
        public bool Set(string value) => StorageType == StorageType.String && Assign(value);

        /// <summary>Parses a value typed in display units ("12.5", "12.5 m²") and stores it.</summary>
        public bool SetValueString(string text)
        {
            if (StorageType == StorageType.String) return Set(text);
            // Only the leading digits, signs, dots and commas are read, so a typed unit symbol is
            // dropped: "250 cm" in a length shown in metres stores 250 m. Revit converts a typed
            // unit instead.
            var number = new string((text ?? "").Trim().TakeWhile(c => char.IsDigit(c) || c == '-' || c == '+' || c == '.' || c == ',').ToArray());
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.CurrentCulture, out var value)) return false;
            if (StorageType == StorageType.Integer) return Set((int)value);
            return StorageType == StorageType.Double && Set(UnitUtils.ConvertToInternalUnits(value, GetUnitTypeId()));
        }

        private bool Assign(object value)
        {
            if (IsReadOnly) return false;
            var old = _value;
            _value = value;
            Element?.Document?.Changed(() => _value = old);
            return true;
        }

        internal void Restore(object value) { _value = value; }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _parameters = new List<Parameter>();

        internal void Insert(Parameter parameter) => _parameters.Add(parameter);
        public IEnumerator<Parameter> GetEnumerator() => _parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
