// Stand-in for the Revit API (Autodesk.Revit.DB): the little geometry the add-in reads (lengths,
// surface areas and volumes).
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class GeometryObject { }

    public class Solid : GeometryObject
    {
        /// <summary>
        /// Area and volume are given numbers in this stub, whereas Revit computes them from the
        /// solid's faces.
        /// </summary>
        internal Solid(double surfaceArea, double volume) { SurfaceArea = surfaceArea; Volume = volume; }
        public double SurfaceArea { get; }
        public double Volume { get; }
    }

    public class Curve : GeometryObject
    {
        internal Curve(double length) { Length = length; }
        public double Length { get; }
    }

    public class Line : Curve
    {
        internal Line(double length) : base(length) { }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { _objects = new List<GeometryObject>(objects); }
        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Location { }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
    }

    /// <summary>
    /// Fine is the only detail level in this stub, whereas Revit also has Coarse, Medium and
    /// Undefined.
    /// </summary>
    public enum ViewDetailLevel { Fine }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public ViewDetailLevel DetailLevel { get; set; }
    }
}
