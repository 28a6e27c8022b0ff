// Stand-in for the Revit API (Autodesk.Revit.DB): the display styles a view is drawn in.
namespace Autodesk.Revit.DB
{
    public enum DisplayStyle { Shading }
}
