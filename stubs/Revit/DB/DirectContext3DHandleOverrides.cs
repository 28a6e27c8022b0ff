// Stand-in for the Revit API (Autodesk.Revit.DB): a view's visibility and colour overrides of
// DirectContext3D handles (link types and instances) and of the objects they draw, by category or
// by object. The user sets them in the host's view settings; no view of a model file has any, so
// the settings types are only read, never made, here.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class DirectContext3DHandleOverrides
    {
        public DirectContext3DHandleSettings GetDirectContext3DHandleSettings(Document doc, ElementId handleId) => null;
    }

    public abstract class DirectContext3DHandleSettings
    {
        public abstract bool Visibility { get; }
        public abstract Color GetColor();
        public abstract IDictionary<DirectContext3DGraphicsData, DirectContext3DGraphicsSettings> GetAllDirectContext3DGraphicsSettings();
    }

    public enum DirectContext3DGraphicsType { eCategory, eCategoryElement }

    public abstract class DirectContext3DGraphicsData
    {
        public abstract DirectContext3DGraphicsType GraphicsType { get; }
        public abstract string GraphicsId { get; }
    }

    public abstract class DirectContext3DGraphicsSettings
    {
        public abstract bool Visibility { get; }
        public abstract Color Color { get; }
    }
}
