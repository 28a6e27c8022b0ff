using Autodesk.Revit.DB;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Colours to apply to objects of a coordination model: the override colour for the objects and
    /// the default colour of the instance, each with a transparency. A transparency outside 0..1
    /// means not given.
    /// </summary>
    public class GraphicsData
    {
        public Color overrideColor;
        public double overrideColorTransparency = -1.0;
        public Color defaultColor;
        public double defaultColorTransparency = -1.0;
    }
}
