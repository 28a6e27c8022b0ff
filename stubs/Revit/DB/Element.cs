// Stand-in for the Revit API (Autodesk.Revit.DB): elements and the element classes the add-in
// reads. They hold what the model file put in them.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Element
    {
        private readonly ParameterSet _parameters = new ParameterSet();
        private readonly Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        internal readonly List<(ElementId Material, double Area, double Volume)> MaterialQuantities = new List<(ElementId, double, double)>();
        internal ElementId TypeId = ElementId.InvalidElementId;
        internal double SolidArea, SolidVolume;
        private string _name = "";

        internal Element(Document document, ElementId id)
        {
            Document = document;
            Id = id;
        }

        public Document Document { get; }
        public ElementId Id { get; }
        public string Name { get => _name.Length == 0 && !(this is ElementType) ? Document?.GetElement(TypeId)?.Name ?? "" : _name; internal set => _name = value ?? ""; }
        public Category Category { get; internal set; }
        public ParameterSet Parameters => _parameters;
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        // Model files hold no groups, phases, design options or locations (but a wall's line).
        public ElementId GroupId => ElementId.InvalidElementId;
        public ElementId CreatedPhaseId => ElementId.InvalidElementId;
        public ElementId DemolishedPhaseId => ElementId.InvalidElementId;
        public DesignOption DesignOption => null;
        public virtual Location Location => null;

        public ElementId GetTypeId() => TypeId;

        public Parameter LookupParameter(string name) => _parameters.FirstOrDefault(p => p.Definition.Name == name);
        public IList<Parameter> GetParameters(string name) => _parameters.Where(p => p.Definition.Name == name).ToList();
        /// <summary>
        /// The fallback to a parameter named by the built-in parameter's label is this stub's own;
        /// Revit matches a built-in parameter only by its id.
        /// </summary>
        public Parameter get_Parameter(BuiltInParameter parameter) =>
            _parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameter)
            ?? LookupParameter(LabelUtils.GetLabelFor(parameter));
        public Parameter get_Parameter(Definition definition) => _parameters.FirstOrDefault(p => p.Definition == definition || p.Definition.Name == definition.Name);

        internal void AddParameter(Definition definition, object value, bool isReadOnly = false) =>
            _parameters.Insert(new Parameter(this, definition, value, isReadOnly));

        /// <summary>
        /// Paint materials are never recorded here, so asking for them always gives an empty list;
        /// Revit returns the materials painted on the element's faces.
        /// </summary>
        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
            returnPaintMaterials ? new List<ElementId>() : MaterialQuantities.Select(m => m.Material).ToList();
        public double GetMaterialArea(ElementId materialId, bool usePaintMaterial) =>
            usePaintMaterial ? 0.0 : MaterialQuantities.Where(m => m.Material == materialId).Sum(m => m.Area);
        public double GetMaterialVolume(ElementId materialId) => MaterialQuantities.Where(m => m.Material == materialId).Sum(m => m.Volume);

        public GeometryElement get_Geometry(Options options) =>
            SolidVolume > 0 || SolidArea > 0 ? new GeometryElement(new GeometryObject[] { new Solid(SolidArea, SolidVolume) }) : null;

        public bool IsHidden(View view) => view.HiddenIds.Contains(Id);
        public bool CanBeHidden(View view) => !(this is ElementType) && !(this is View) && Category != null;

        public Entity GetEntity(Schema schema) => _entities.TryGetValue(schema.GUID, out var entity) ? entity.Copy() : new Entity();
        public void SetEntity(Entity entity)
        {
            var guid = entity.Schema.GUID;
            var old = _entities.TryGetValue(guid, out var e) ? e : null;
            _entities[guid] = entity.Copy();
            Document?.Changed(() => { if (old == null) _entities.Remove(guid); else _entities[guid] = old; });
        }
        internal void DeleteEntity(Schema schema) => _entities.Remove(schema.GUID);

        public override string ToString() => $"{Category?.Name} {Name} [{Id}]";
    }

    public class ElementType : Element
    {
        internal ElementType(Document document, ElementId id) : base(document, id) { }
        public string FamilyName { get; internal set; } = "";
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Document document, ElementId id) : base(document, id) { }
        public Family Family { get; internal set; }
    }

    public class Family : Element
    {
        internal Family(Document document, ElementId id) : base(document, id) { }
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(Document document, ElementId id) : base(document, id) { }
        public FamilySymbol Symbol => Document.GetElement(TypeId) as FamilySymbol;
        public Element Host { get; internal set; }
        public Architecture.Room Room { get; internal set; }
        public Architecture.Room FromRoom { get; internal set; }
        public Architecture.Room ToRoom { get; internal set; }
    }

    public class Wall : Element
    {
        internal Wall(Document document, ElementId id) : base(document, id) { }
        /// <summary>The location line; its length is the wall's "Length" parameter.</summary>
        public override Location Location => new LocationCurve(new Line(LookupParameter("Length")?.AsDouble() ?? 0.0));
    }

    public class CurtainSystem : Element
    {
        internal CurtainSystem(Document document, ElementId id) : base(document, id) { }
    }

    public class Material : Element
    {
        internal Material(Document document, ElementId id) : base(document, id) { }
    }

    public class Level : Element
    {
        internal Level(Document document, ElementId id) : base(document, id) { }
    }

    /// <summary>Read by the add-in; no model file puts an element in a design option.</summary>
    public abstract class DesignOption : Element
    {
        internal DesignOption(Document document, ElementId id) : base(document, id) { }
        public abstract bool IsPrimary { get; }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document, ElementId id) : base(document, id) { }
        public string Number => LookupParameter("Project Number")?.AsString() ?? "";
    }

    public enum TemporaryViewMode { TemporaryHideIsolate = 0 }

    public class View : Element
    {
        internal readonly HashSet<ElementId> HiddenIds = new HashSet<ElementId>();
        internal HashSet<ElementId> TemporaryHidden;
        internal HashSet<ElementId> TemporaryIsolated;

        internal View(Document document, ElementId id) : base(document, id) { }

        public bool CanBePrinted => true;

        /// <summary>Towards the viewer: a view looks down on the model.</summary>
        public XYZ ViewDirection { get; } = XYZ.BasisZ;
        public XYZ UpDirection { get; } = XYZ.BasisY;
        public bool CropBoxActive => false; // a model file's views are not cropped: no crop box is made
        public BoundingBoxXYZ CropBox => null;
        public TemporaryViewModes TemporaryViewModes { get; } = new TemporaryViewModes();
        public DirectContext3DHandleOverrides GetDirectContext3DHandleOverrides() => new DirectContext3DHandleOverrides();

        /// <summary>
        /// Nothing here checks CanBeHidden, so any id is added; Revit throws an ArgumentException
        /// when one of the elements cannot be hidden in the view.
        /// </summary>
        public void HideElements(ICollection<ElementId> ids)
        {
            var added = ids.Where(HiddenIds.Add).ToList();
            Document?.Changed(() => HiddenIds.ExceptWith(added));
        }

        public void UnhideElements(ICollection<ElementId> ids)
        {
            var removed = ids.Where(HiddenIds.Remove).ToList();
            Document?.Changed(() => HiddenIds.UnionWith(removed));
        }

        public void HideElementsTemporary(ICollection<ElementId> ids) { TemporaryHidden = new HashSet<ElementId>(ids); TemporaryIsolated = null; }
        public void IsolateElementsTemporary(ICollection<ElementId> ids) { TemporaryIsolated = new HashSet<ElementId>(ids); TemporaryHidden = null; }
        public bool IsInTemporaryViewMode(TemporaryViewMode mode) => TemporaryHidden != null || TemporaryIsolated != null;
        public void DisableTemporaryViewMode(TemporaryViewMode mode) { TemporaryHidden = null; TemporaryIsolated = null; }

        /// <summary>Whether the element shows in this view, with the hidden and temporary states applied.</summary>
        public bool IsElementVisibleInTemporaryViewMode(TemporaryViewMode mode, ElementId id) =>
            !HiddenIds.Contains(id) && (TemporaryHidden == null || !TemporaryHidden.Contains(id)) && (TemporaryIsolated == null || TemporaryIsolated.Contains(id));
    }

    public class View3D : View
    {
        internal View3D(Document document, ElementId id) : base(document, id) { }
    }

    public class BoundarySegment
    {
        private readonly Curve _curve;
        internal BoundarySegment(ElementId elementId, Curve curve) { ElementId = elementId; _curve = curve; }
        public ElementId ElementId { get; }
        public Curve GetCurve() => _curve;
    }

    public enum SpatialElementBoundaryLocation { Finish = 0 }
    public enum SpatialElementType { Room = 0 }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
    }

    /// <summary>A document's area and volume settings: rooms of a model file are bounded at the wall finish.</summary>
    public class AreaVolumeSettings
    {
        private AreaVolumeSettings() { }
        public static AreaVolumeSettings GetAreaVolumeSettings(Document document) => new AreaVolumeSettings();
        public SpatialElementBoundaryLocation GetSpatialElementBoundaryLocation(SpatialElementType type) => SpatialElementBoundaryLocation.Finish;
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element
    {
        internal readonly List<BoundarySegment> Boundary = new List<BoundarySegment>();
        internal Room(Document document, ElementId id) : base(document, id) { }

        public Level Level => Document.GetElement(LevelId) as Level;
        public double Area => LookupParameter("Area")?.AsDouble() ?? 0.0;
        /// <summary>
        /// The options are ignored and the stored loop is returned as it is; Revit computes the
        /// segments at the boundary location the options ask for.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            Boundary.Count == 0 ? new List<IList<BoundarySegment>>() : new List<IList<BoundarySegment>> { Boundary.ToList() };
    }
}
