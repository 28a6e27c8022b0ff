// Stand-in for the Revit API (Autodesk.Revit.DB): the host's colour settings, a white background with
// blue selection colours.
namespace Autodesk.Revit.DB
{
    public class ColorOptions
    {
        private static readonly ColorOptions _options = new ColorOptions();

        public static ColorOptions GetColorOptions() => _options;

        public Color BackgroundColor { get; } = new Color(255, 255, 255);
        public Color SelectionColor { get; } = new Color(0, 59, 189);
        public Color PreselectionColor { get; } = new Color(0, 120, 215);
    }
}
