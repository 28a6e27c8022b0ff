// Stand-in for the Revit API (Autodesk.Revit.DB): an element whose graphics a server draws through
// DirectContext3D, placed with a transform.
namespace Autodesk.Revit.DB
{
    public class DirectShape : Element
    {
        private readonly Transform _transform;

        internal DirectShape(Document document, ElementId id, Transform transform) : base(document, id) { _transform = transform; }

        public Transform GetDirectContextTransform() => new Transform(_transform);
    }
}
