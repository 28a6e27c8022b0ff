// Stand-in for the Revit API (Autodesk.Revit.DB): the built-in categories and parameters that the
// add-in names, with the labels that the stand-in's model files use for them.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// These numbers are not Revit's own values for these categories, so nothing should rely on
    /// them matching a real BuiltInCategory value; the same holds for BuiltInParameter below.
    /// </summary>
    public enum BuiltInCategory
    {
        OST_Walls = -2001000, OST_Floors, OST_Roofs, OST_StructuralColumns, OST_StructuralFraming, OST_Stairs,
        OST_Rooms, OST_Areas, OST_EdgeSlab, OST_AreaRein
    }

    public enum BuiltInParameter
    {
        KEYNOTE_PARAM = -1001000, ROOM_HEIGHT, HOST_AREA_COMPUTED, STAIRS_BASE_LEVEL, ELEM_EXTERNAL_DATA_STATUS_PARAM
    }

    internal static class BuiltInCategoryLabels
    {
        private static readonly Dictionary<BuiltInCategory, string> Labels = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_Walls, "Walls" }, { BuiltInCategory.OST_Floors, "Floors" }, { BuiltInCategory.OST_Roofs, "Roofs" },
            { BuiltInCategory.OST_StructuralColumns, "Structural Columns" }, { BuiltInCategory.OST_StructuralFraming, "Structural Framing" },
            { BuiltInCategory.OST_Stairs, "Stairs" }, { BuiltInCategory.OST_Rooms, "Rooms" }, { BuiltInCategory.OST_Areas, "Areas" },
            { BuiltInCategory.OST_EdgeSlab, "Slab Edges" },
        };

        internal static string Get(BuiltInCategory category) => Labels.TryGetValue(category, out var label) ? label : category.ToString();

        internal static BuiltInCategory? Find(string name)
        {
            foreach (var pair in Labels) if (pair.Value == name || pair.Key.ToString() == name) return pair.Key;
            return null;
        }
    }

    internal static class BuiltInParameterLabels
    {
        private static readonly Dictionary<BuiltInParameter, string> Labels = new Dictionary<BuiltInParameter, string>
        {
            { BuiltInParameter.KEYNOTE_PARAM, "Keynote" }, { BuiltInParameter.ROOM_HEIGHT, "Unbounded Height" },
            { BuiltInParameter.HOST_AREA_COMPUTED, "Area" }, { BuiltInParameter.STAIRS_BASE_LEVEL, "Base Level" },
        };

        internal static string Get(BuiltInParameter parameter) => Labels.TryGetValue(parameter, out var label) ? label : parameter.ToString();
    }
}
