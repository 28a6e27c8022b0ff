// Stand-in for the Revit API: the namespaces Autodesk.Revit.DB.Structure and Autodesk.Revit.DB.Analysis,
// which callers import without using any of their types.
namespace Autodesk.Revit.DB.Structure
{
    internal static class NamespaceMarker { }
}

namespace Autodesk.Revit.DB.Analysis
{
    internal static class NamespaceMarker { }
}
