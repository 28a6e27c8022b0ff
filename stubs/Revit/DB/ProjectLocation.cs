// Stand-in for the Revit API (Autodesk.Revit.DB): where the project lies: the offsets and rotation of
// the project's origin, as the document holds them.
namespace Autodesk.Revit.DB
{
    public class ProjectLocation
    {
        private readonly ProjectPosition _position;

        internal ProjectLocation(ProjectPosition position) { _position = position; }

        /// <summary>The position of the project's origin; this stand-in holds no other point's.</summary>
        public ProjectPosition GetProjectPosition(XYZ point) => _position;
    }

    public class ProjectPosition
    {
        internal ProjectPosition(double eastWest, double northSouth, double elevation, double angle) { EastWest = eastWest; NorthSouth = northSouth; Elevation = elevation; Angle = angle; }

        public double EastWest { get; }
        public double NorthSouth { get; }
        public double Elevation { get; }
        public double Angle { get; }
    }
}
