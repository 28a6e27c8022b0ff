// Stand-in for the Revit API (Autodesk.Revit.DB): the host's colour settings, a white background with
// blue selection colours until the host changes them.
namespace Autodesk.Revit.DB
{
    public class ColorOptions
    {
        private static readonly ColorOptions _options = new ColorOptions();

        public static ColorOptions GetColorOptions() => _options;

        public Color BackgroundColor { get; set; } = new Color(255, 255, 255);
        public Color SelectionColor { get; set; } = new Color(0, 59, 189);
        public Color PreselectionColor { get; set; } = new Color(0, 120, 215);
    }
}
