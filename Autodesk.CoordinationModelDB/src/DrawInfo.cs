using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// What a view of a link instance was last drawn with. Pick, snapping and the mirroring fix
    /// work against it.
    /// </summary>
    public class DrawInfo
    {
        public Camera camera;
        public Rectangle clipRect;
        public List<ClipPlane> clipPlanes;
    }
}
