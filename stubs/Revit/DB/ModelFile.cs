// Stand-in for the Revit API: reads a model file of the stand-in's own plain format into a Document.
//
// One record a line, fields separated by ';', each field "key=value"; '#' starts a comment line.
//   project;   Title=Example house; Project Number=P-001
//   units;     length=mm                        (display unit per spec: length, area, volume)
//   level;     id=1; Name=Level 0
//   view;      id=2; Name=Level 0               (the first view is the active view)
//   material;  id=20; Name=Concrete; Keynote=M-01
//   type;      id=10; Category=Walls; Family=Basic Wall; Name=Concrete 200; Cost:currency=120
//   element;   id=100; Category=Walls; Type=10; Level=1; Length=10 m; Materials=20 28 m2 5.6 m3
//   parameter; Name=Cost Reference; Spec=text; Binding=type; Categories=Walls, Floors
//   selection; ids=100 101
// Other keys are parameters: "Name[:spec][:readonly]=value". A value with a unit symbol (m, cm, mm,
// m2, m3, yd3, kg, deg, ...) is a measured double of that spec; without one it is text unless a spec
// (text, integer, yesno, number, currency, length, area, volume, mass, angle) says otherwise.
// Element keys: Type, Level, Host, Room, FromRoom, ToRoom (ids); Materials=id area volume[, ...];
// Boundary=id length[, ...] (room boundary segments); Solid=area volume (its geometry).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    internal static class ModelFile
    {
        private static readonly string[] Specials =
            { "id", "Category", "Type", "Family", "Name", "Level", "Host", "Room", "FromRoom", "ToRoom", "Materials", "Boundary", "Solid" };

        public static Document Read(Application application, string path)
        {
            var document = new Document(application, Path.GetFullPath(path));
            var reader = new Reader(document);
            var number = 0;
            foreach (var raw in File.ReadAllLines(path))
            {
                number++;
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try { reader.Record(line); }
                catch (Exception ex) { throw new FormatException($"{path}({number}): {ex.Message}", ex); }
            }
            reader.Finish();
            return document;
        }

        private class Reader
        {
            private readonly Document _doc;
            private readonly Dictionary<string, Definition> _definitions = new Dictionary<string, Definition>();
            private readonly List<(Element Element, Dictionary<string, string> Fields)> _links = new List<(Element, Dictionary<string, string>)>();

            internal Reader(Document document)
            {
                _doc = document;
                _doc.ProjectInformation = _doc.Add(new ProjectInfo(_doc, _doc.NewId()) { Category = _doc.GetOrAddCategory("Project Information") });
            }

            internal void Record(string line)
            {
                var parts = line.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
                var kind = parts[0].ToLowerInvariant();
                var fields = new Dictionary<string, string>();
                foreach (var part in parts.Skip(1))
                {
                    var eq = part.IndexOf('=');
                    if (eq <= 0) throw new FormatException($"\"{part}\" is not key=value.");
                    fields[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
                }

                switch (kind)
                {
                    case "project":
                        if (fields.TryGetValue("Title", out var title)) { _doc.Title = title; fields.Remove("Title"); }
                        SetParameters(_doc.ProjectInformation, fields);
                        break;
                    case "units":
                        foreach (var f in fields) SetUnits(f.Key, f.Value);
                        break;
                    case "level": Create(new Level(_doc, Id(fields)), "Levels", fields); break;
                    case "view": var view = Create(new View(_doc, Id(fields)), "Views", fields); _doc.ActiveView = _doc.ActiveView ?? view; break;
                    case "material": Create(new Material(_doc, Id(fields)), "Materials", fields); break;
                    case "type": CreateType(fields); break;
                    case "element": CreateElement(fields); break;
                    case "parameter": Bind(fields); break;
                    case "selection": _doc.InitialSelection = Ids(fields["ids"]).ToList(); break;
                    default: throw new FormatException($"Unknown record \"{parts[0]}\".");
                }
            }

            internal void Finish()
            {
                // Links are resolved only after every record is read, so a record may name ids
                // that are defined further down. Material areas and volumes, boundary lengths and
                // solid sizes are the file's numbers, whereas Revit computes them from the model's
                // geometry.
                foreach (var (element, fields) in _links)
                {
                    if (fields.TryGetValue("Type", out var type)) element.TypeId = Ref<ElementType>(type).Id;
                    if (fields.TryGetValue("Level", out var level)) element.LevelId = Ref<Level>(level).Id;
                    if (element is FamilyInstance instance)
                    {
                        if (fields.TryGetValue("Host", out var host)) instance.Host = Ref<Element>(host);
                        if (fields.TryGetValue("Room", out var room)) instance.Room = Ref<Architecture.Room>(room);
                        if (fields.TryGetValue("FromRoom", out var from)) instance.FromRoom = Ref<Architecture.Room>(from);
                        if (fields.TryGetValue("ToRoom", out var to)) instance.ToRoom = Ref<Architecture.Room>(to);
                    }
                    if (fields.TryGetValue("Materials", out var materials))
                        foreach (var m in materials.Split(',').Select(s => s.Trim().Split(new[] { ' ' }, 2)))
                        {
                            var quantities = Quantities(m.Length > 1 ? m[1] : "");
                            element.MaterialQuantities.Add((Ref<Material>(m[0]).Id, quantities.Count > 0 ? quantities[0] : 0, quantities.Count > 1 ? quantities[1] : 0));
                        }
                    // Each boundary segment is a Line that holds only a length, with no end
                    // points, unlike Revit's boundary curves.
                    if (fields.TryGetValue("Boundary", out var boundary) && element is Architecture.Room bounded)
                        foreach (var b in boundary.Split(',').Select(s => s.Trim().Split(new[] { ' ' }, 2)))
                            bounded.Boundary.Add(new BoundarySegment(Ref<Element>(b[0]).Id, new Line(Quantities(b.Length > 1 ? b[1] : "").FirstOrDefault())));
                    if (fields.TryGetValue("Solid", out var solid))
                    {
                        var quantities = Quantities(solid);
                        element.SolidArea = quantities.FirstOrDefault();
                        element.SolidVolume = quantities.Skip(1).FirstOrDefault();
                    }
                }
                _doc.ActiveView = _doc.ActiveView ?? Create(new View3D(_doc, _doc.NewId()), "Views", new Dictionary<string, string> { { "Name", "{3D}" } });
            }

            private T Create<T>(T element, string category, Dictionary<string, string> fields) where T : Element
            {
                if (_doc.GetElement(element.Id) != null) throw new FormatException($"The id {element.Id} is used twice.");
                element.Name = fields.TryGetValue("Name", out var name) ? name : "";
                element.Category = category == null ? null : _doc.GetOrAddCategory(category);
                SetParameters(element, fields);
                _links.Add((element, fields));
                return _doc.Add(element);
            }

            private void CreateType(Dictionary<string, string> fields)
            {
                var category = Category(fields);
                ElementType type;
                if (fields.TryGetValue("Family", out var familyName) && !SystemFamily(category))
                {
                    var family = _doc.Elements.Values.OfType<Family>().FirstOrDefault(f => f.Name == familyName)
                        ?? _doc.Add(new Family(_doc, _doc.NewId()) { Name = familyName, Category = _doc.GetOrAddCategory(category) });
                    type = new FamilySymbol(_doc, Id(fields)) { Family = family };
                }
                else type = new ElementType(_doc, Id(fields));
                type.FamilyName = familyName ?? category;
                Create(type, category, fields);
            }

            private void CreateElement(Dictionary<string, string> fields)
            {
                var category = Category(fields);
                var id = Id(fields);
                Element element;
                if (category == "Rooms") element = new Architecture.Room(_doc, id);
                else if (category == "Walls") element = new Wall(_doc, id);
                else if (category == "Curtain Systems") element = new CurtainSystem(_doc, id);
                else if (fields.TryGetValue("Type", out var type) && _doc.GetElement(Ref(type)) is FamilySymbol) element = new FamilyInstance(_doc, id);
                else element = new Element(_doc, id);
                Create(element, category, fields);
            }

            private void Bind(Dictionary<string, string> fields)
            {
                var definition = Definition(fields["Name"], fields.TryGetValue("Spec", out var spec) ? Spec(spec) : SpecTypeId.String.Text);
                var categories = new CategorySet();
                foreach (var name in fields["Categories"].Split(',').Select(c => c.Trim())) categories.Insert(_doc.GetOrAddCategory(name));
                var binding = fields.TryGetValue("Binding", out var kind) && kind == "type" ? (Binding)new TypeBinding(categories) : new InstanceBinding(categories);
                _doc.ParameterBindings.Insert(definition, binding);
            }

            private void SetParameters(Element element, Dictionary<string, string> fields)
            {
                foreach (var field in fields.Where(f => !Specials.Contains(f.Key)))
                {
                    var options = field.Key.Split(':').Select(o => o.Trim()).ToList();
                    var spec = options.Skip(1).Where(o => o != "readonly").Select(Spec).FirstOrDefault();
                    var value = Value(field.Value, ref spec);
                    var existing = element.LookupParameter(options[0]);
                    // A parameter the element already has takes the file's value through Restore,
                    // which skips the read-only check and records no undo step, unlike the public
                    // Set methods.
                    if (existing != null) existing.Restore(value);
                    else element.AddParameter(Definition(options[0], spec), value, options.Contains("readonly"));
                }
            }

            private object Value(string text, ref ForgeTypeId spec)
            {
                var parts = text.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                var symbol = parts.Length == 2 ? UnitTable.Symbols.FirstOrDefault(s => s.Symbol == parts[1].Trim()) : default;
                if (symbol.Unit != null && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var measured))
                {
                    spec = spec ?? symbol.Spec;
                    return UnitUtils.ConvertToInternalUnits(measured, symbol.Unit);
                }
                spec = spec ?? SpecTypeId.String.Text;
                if (spec == SpecTypeId.String.Text) return text;
                if (spec == SpecTypeId.Boolean.YesNo) return text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text == "1" ? 1 : 0;
                if (spec == SpecTypeId.Int.Integer) return int.Parse(text, CultureInfo.InvariantCulture);
                var number = double.Parse(text, CultureInfo.InvariantCulture);
                return UnitUtils.ConvertToInternalUnits(number, _doc.GetUnits().GetFormatOptions(spec).GetUnitTypeId());
            }

            private Definition Definition(string name, ForgeTypeId spec)
            {
                if (!_definitions.TryGetValue(name, out var definition))
                    _definitions[name] = definition = new InternalDefinition(name, spec);
                return definition;
            }

            private void SetUnits(string specName, string symbol)
            {
                var unit = UnitTable.Symbols.FirstOrDefault(s => s.Symbol == symbol);
                if (unit.Unit == null) throw new FormatException($"Unknown unit \"{symbol}\".");
                _doc.GetUnits().SetFormatOptions(Spec(specName), new FormatOptions(unit.Unit));
            }

            private static ForgeTypeId Spec(string name)
            {
                switch (name.ToLowerInvariant())
                {
                    case "text": return SpecTypeId.String.Text;
                    case "integer": return SpecTypeId.Int.Integer;
                    case "yesno": return SpecTypeId.Boolean.YesNo;
                    case "number": return SpecTypeId.Number;
                    case "currency": return SpecTypeId.Currency;
                    case "length": return SpecTypeId.Length;
                    case "area": return SpecTypeId.Area;
                    case "volume": return SpecTypeId.Volume;
                    case "mass": return SpecTypeId.Mass;
                    case "angle": return SpecTypeId.Angle;
                    default: throw new FormatException($"Unknown spec \"{name}\".");
                }
            }

            private List<double> Quantities(string text)
            {
                var result = new List<double>();
                var parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i + 1 < parts.Length; i += 2)
                {
                    ForgeTypeId spec = null;
                    result.Add(Value(parts[i] + " " + parts[i + 1], ref spec) is double d ? d : 0.0);
                }
                return result;
            }

            private static bool SystemFamily(string category) => new[] { "Walls", "Floors", "Roofs", "Ceilings", "Stairs" }.Contains(category);
            private static string Category(Dictionary<string, string> fields) =>
                fields.TryGetValue("Category", out var category) ? category : throw new FormatException("The record has no Category.");
            private static ElementId Id(Dictionary<string, string> fields) =>
                fields.TryGetValue("id", out var id) ? Ref(id) : throw new FormatException("The record has no id.");
            private static ElementId Ref(string text) => new ElementId(long.Parse(text.Trim(), CultureInfo.InvariantCulture));
            private static IEnumerable<ElementId> Ids(string text) => text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Ref);

            private T Ref<T>(string text) where T : Element =>
                _doc.GetElement(Ref(text)) as T ?? throw new FormatException($"The id {text} names no {typeof(T).Name}.");
        }
    }
}
