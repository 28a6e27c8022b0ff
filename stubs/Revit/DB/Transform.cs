// Stand-in for the Revit API (Autodesk.Revit.DB): an affine transform, as an origin and three basis
// vectors.
using System;

namespace Autodesk.Revit.DB
{
    public class Transform
    {
        public Transform() : this(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ) { }
        public Transform(Transform source) : this(source.Origin, source.BasisX, source.BasisY, source.BasisZ) { }
        private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ) { Origin = origin; BasisX = basisX; BasisY = basisY; BasisZ = basisZ; }

        public static Transform Identity => new Transform();

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };

        /// <summary>Rotation by an angle in radians about an axis through the origin.</summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            double length = Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
            double x = axis.X / length, y = axis.Y / length, z = axis.Z / length, c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            return new Transform(XYZ.Zero,
                new XYZ(t * x * x + c, t * x * y + s * z, t * x * z - s * y),
                new XYZ(t * x * y - s * z, t * y * y + c, t * y * z + s * x),
                new XYZ(t * x * z + s * y, t * y * z - s * x, t * z * z + c));
        }

        public XYZ OfVector(XYZ v) => new XYZ(
            BasisX.X * v.X + BasisY.X * v.Y + BasisZ.X * v.Z,
            BasisX.Y * v.X + BasisY.Y * v.Y + BasisZ.Y * v.Z,
            BasisX.Z * v.X + BasisY.Z * v.Y + BasisZ.Z * v.Z);

        public XYZ OfPoint(XYZ p) { XYZ v = OfVector(p); return new XYZ(v.X + Origin.X, v.Y + Origin.Y, v.Z + Origin.Z); }

        /// <summary>This transform applied after the given one.</summary>
        public Transform Multiply(Transform right) => new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);

        private double Determinant =>
            BasisX.X * (BasisY.Y * BasisZ.Z - BasisZ.Y * BasisY.Z) - BasisY.X * (BasisX.Y * BasisZ.Z - BasisZ.Y * BasisX.Z) + BasisZ.X * (BasisX.Y * BasisY.Z - BasisY.Y * BasisX.Z);

        public bool HasReflection => Determinant < 0;

        public Transform Inverse
        {
            get
            {
                // The rows of the inverse of the basis matrix are the cross products of its columns over the determinant.
                double d = Determinant;
                XYZ r0 = BasisY.CrossProduct(BasisZ), r1 = BasisZ.CrossProduct(BasisX), r2 = BasisX.CrossProduct(BasisY);
                var inverse = new Transform(XYZ.Zero,
                    new XYZ(r0.X / d, r1.X / d, r2.X / d), new XYZ(r0.Y / d, r1.Y / d, r2.Y / d), new XYZ(r0.Z / d, r1.Z / d, r2.Z / d));
                XYZ o = inverse.OfVector(Origin);
                inverse.Origin = new XYZ(-o.X, -o.Y, -o.Z);
                return inverse;
            }
        }
    }
}
