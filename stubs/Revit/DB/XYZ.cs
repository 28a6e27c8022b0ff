// Stand-in for the Revit API (Autodesk.Revit.DB): a point or vector in model space.
namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static XYZ Zero { get; } = new XYZ(0, 0, 0);
        /// <summary>
        /// Internal here; Revit's XYZ.BasisX is public.
        /// </summary>
        internal static XYZ BasisX { get; } = new XYZ(1, 0, 0);
        public static XYZ BasisY { get; } = new XYZ(0, 1, 0);
        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public XYZ CrossProduct(XYZ v) => new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        public static XYZ operator -(XYZ v) => new XYZ(-v.X, -v.Y, -v.Z);
    }
}
