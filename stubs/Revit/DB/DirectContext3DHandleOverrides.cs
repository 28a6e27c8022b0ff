// Stand-in for the Revit API (Autodesk.Revit.DB): a view's visibility and colour overrides of
// DirectContext3D handles (link types and instances) and of the objects they draw, by category or
// by object. The host puts them in with SetDirectContext3DHandleSettings.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class DirectContext3DHandleOverrides
    {
        private readonly Dictionary<ElementId, DirectContext3DHandleSettings> _settings = new Dictionary<ElementId, DirectContext3DHandleSettings>();

        public void SetDirectContext3DHandleSettings(ElementId handleId, DirectContext3DHandleSettings settings) => _settings[handleId] = settings;

        public DirectContext3DHandleSettings GetDirectContext3DHandleSettings(Document doc, ElementId handleId) =>
            _settings.TryGetValue(handleId, out var settings) ? settings : null;
    }

    public class DirectContext3DHandleSettings
    {
        private readonly Color _color;
        private readonly IDictionary<DirectContext3DGraphicsData, DirectContext3DGraphicsSettings> _graphicsSettings;

        public DirectContext3DHandleSettings(bool visibility, Color color, IDictionary<DirectContext3DGraphicsData, DirectContext3DGraphicsSettings> graphicsSettings)
        {
            Visibility = visibility;
            _color = color ?? new Color();
            _graphicsSettings = graphicsSettings ?? new Dictionary<DirectContext3DGraphicsData, DirectContext3DGraphicsSettings>();
        }

        public bool Visibility { get; }
        public Color GetColor() => _color;
        public IDictionary<DirectContext3DGraphicsData, DirectContext3DGraphicsSettings> GetAllDirectContext3DGraphicsSettings() => _graphicsSettings;
    }

    public enum DirectContext3DGraphicsType { eCategory, eCategoryElement }

    public class DirectContext3DGraphicsData
    {
        public DirectContext3DGraphicsData(DirectContext3DGraphicsType graphicsType, string graphicsId) { GraphicsType = graphicsType; GraphicsId = graphicsId; }

        public DirectContext3DGraphicsType GraphicsType { get; }
        public string GraphicsId { get; }
    }

    public class DirectContext3DGraphicsSettings
    {
        public DirectContext3DGraphicsSettings(bool visibility, Color color) { Visibility = visibility; Color = color ?? new Color(); }

        public bool Visibility { get; }
        public Color Color { get; }
    }
}
