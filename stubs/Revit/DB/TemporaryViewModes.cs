// Stand-in for the Revit API (Autodesk.Revit.DB): the temporary modes of a view, such as revealing
// hidden elements.
namespace Autodesk.Revit.DB
{
    public class TemporaryViewModes
    {
        public bool RevealHiddenElements { get; set; }
    }
}
