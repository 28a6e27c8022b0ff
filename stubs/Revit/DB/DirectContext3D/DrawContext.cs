// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D): what the host draws a frame with.
// The host sets the camera, clip rectangle and clip planes with SetFrame before it asks a server to
// draw, and the server reads them back.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.DirectContext3D
{
    public static class DrawContext
    {
        private static Camera _camera;
        private static Rectangle _clipRectangle;
        private static IList<ClipPlane> _clipPlanes = new List<ClipPlane>();

        public static void SetFrame(Camera camera, Rectangle clipRectangle, IList<ClipPlane> clipPlanes)
        {
            _camera = camera;
            _clipRectangle = clipRectangle;
            _clipPlanes = clipPlanes;
        }

        public static Camera GetCamera() => _camera;
        public static Rectangle GetClipRectangle() => _clipRectangle;
        public static IList<ClipPlane> GetClipPlanes() => _clipPlanes;
    }

    public class Camera
    {
        public Camera(XYZ eyePosition, XYZ viewDirection, XYZ upDirection) { EyePosition = eyePosition; ViewDirection = viewDirection; UpDirection = upDirection; }
        public Camera(Camera source) : this(source.EyePosition, source.ViewDirection, source.UpDirection) { }

        public XYZ EyePosition { get; }
        public XYZ ViewDirection { get; }
        public XYZ UpDirection { get; }
    }

    public class ClipPlane
    {
        internal ClipPlane(XYZ normal, XYZ origin) { Normal = normal; Origin = origin; }

        public XYZ Normal { get; }
        public XYZ Origin { get; }
    }
}
