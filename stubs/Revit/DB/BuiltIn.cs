// Stand-in for the Revit API (Autodesk.Revit.DB): the built-in categories and parameters that the
// add-in names, with the labels that the stand-in's model files use for them.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2001000, OST_Floors, OST_Roofs, OST_Ceilings, OST_Doors, OST_Windows, OST_Columns,
        OST_StructuralColumns, OST_StructuralFraming, OST_StructuralFoundation, OST_Stairs, OST_Railings,
        OST_Rooms, OST_Areas, OST_MEPSpaces, OST_HVAC_Zones, OST_GenericModel, OST_Furniture, OST_CurtainWallPanels,
        OST_Cornices, OST_EdgeSlab, OST_AreaRein, OST_DetailComponents, OST_GenericAnnotation, OST_ImportObjectStyles,
        OST_ProjectBasePoint, OST_ProjectInformation, OST_RvtLinks, OST_SharedBasePoint, OST_SpaceTags, OST_TextNotes,
        OST_Viewers, OST_Levels, OST_Materials, OST_Views
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_TYPE_NAME = -1001000, ALL_MODEL_FAMILY_NAME, ALL_MODEL_DESCRIPTION, ALL_MODEL_TYPE_COMMENTS,
        ALL_MODEL_INSTANCE_COMMENTS, ALL_MODEL_MARK, KEYNOTE_PARAM, ROOM_HEIGHT, ROOM_AREA, ROOM_NAME, ROOM_NUMBER,
        HOST_AREA_COMPUTED, HOST_VOLUME_COMPUTED, CURVE_ELEM_LENGTH, STAIRS_BASE_LEVEL, LEVEL_PARAM, ELEM_TYPE_PARAM,
        ELEM_EXTERNAL_DATA_STATUS_PARAM
    }

    internal static class BuiltInCategoryLabels
    {
        private static readonly Dictionary<BuiltInCategory, string> Labels = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_Walls, "Walls" }, { BuiltInCategory.OST_Floors, "Floors" }, { BuiltInCategory.OST_Roofs, "Roofs" },
            { BuiltInCategory.OST_Ceilings, "Ceilings" }, { BuiltInCategory.OST_Doors, "Doors" }, { BuiltInCategory.OST_Windows, "Windows" },
            { BuiltInCategory.OST_Columns, "Columns" }, { BuiltInCategory.OST_StructuralColumns, "Structural Columns" },
            { BuiltInCategory.OST_StructuralFraming, "Structural Framing" }, { BuiltInCategory.OST_StructuralFoundation, "Structural Foundations" },
            { BuiltInCategory.OST_Stairs, "Stairs" }, { BuiltInCategory.OST_Railings, "Railings" }, { BuiltInCategory.OST_Rooms, "Rooms" },
            { BuiltInCategory.OST_Areas, "Areas" }, { BuiltInCategory.OST_MEPSpaces, "Spaces" }, { BuiltInCategory.OST_HVAC_Zones, "HVAC Zones" },
            { BuiltInCategory.OST_GenericModel, "Generic Models" }, { BuiltInCategory.OST_Furniture, "Furniture" },
            { BuiltInCategory.OST_CurtainWallPanels, "Curtain Panels" }, { BuiltInCategory.OST_Cornices, "Wall Sweeps" },
            { BuiltInCategory.OST_EdgeSlab, "Slab Edges" }, { BuiltInCategory.OST_Levels, "Levels" }, { BuiltInCategory.OST_Materials, "Materials" },
            { BuiltInCategory.OST_ProjectInformation, "Project Information" }, { BuiltInCategory.OST_Views, "Views" },
        };

        internal static string Get(BuiltInCategory category) => Labels.TryGetValue(category, out var label) ? label : category.ToString();

        internal static BuiltInCategory Find(string name)
        {
            foreach (var pair in Labels) if (pair.Value == name || pair.Key.ToString() == name) return pair.Key;
            return BuiltInCategory.INVALID;
        }
    }

    internal static class BuiltInParameterLabels
    {
        private static readonly Dictionary<BuiltInParameter, string> Labels = new Dictionary<BuiltInParameter, string>
        {
            { BuiltInParameter.ALL_MODEL_TYPE_NAME, "Type Name" }, { BuiltInParameter.ALL_MODEL_FAMILY_NAME, "Family Name" },
            { BuiltInParameter.ALL_MODEL_DESCRIPTION, "Description" }, { BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, "Type Comments" },
            { BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, "Comments" }, { BuiltInParameter.ALL_MODEL_MARK, "Mark" },
            { BuiltInParameter.KEYNOTE_PARAM, "Keynote" }, { BuiltInParameter.ROOM_HEIGHT, "Unbounded Height" },
            { BuiltInParameter.ROOM_AREA, "Area" }, { BuiltInParameter.ROOM_NAME, "Name" }, { BuiltInParameter.ROOM_NUMBER, "Number" },
            { BuiltInParameter.HOST_AREA_COMPUTED, "Area" }, { BuiltInParameter.HOST_VOLUME_COMPUTED, "Volume" },
            { BuiltInParameter.CURVE_ELEM_LENGTH, "Length" }, { BuiltInParameter.STAIRS_BASE_LEVEL, "Base Level" },
            { BuiltInParameter.LEVEL_PARAM, "Level" }, { BuiltInParameter.ELEM_TYPE_PARAM, "Type" },
        };

        internal static string Get(BuiltInParameter parameter) => Labels.TryGetValue(parameter, out var label) ? label : parameter.ToString();
    }
}
