using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// The categories that the export configuration compares by number with a category id.
    /// </summary>
    public enum COBuiltInCategory
    {
        OST_Areas = BuiltInCategory.OST_Areas,
        OST_EdgeSlab = BuiltInCategory.OST_EdgeSlab,
        OST_Floors = BuiltInCategory.OST_Floors,
        OST_Roofs = BuiltInCategory.OST_Roofs,
        OST_Rooms = BuiltInCategory.OST_Rooms,
        OST_StructuralColumns = BuiltInCategory.OST_StructuralColumns,
        OST_StructuralFraming = BuiltInCategory.OST_StructuralFraming,
        OST_Walls = BuiltInCategory.OST_Walls,
    }
}
