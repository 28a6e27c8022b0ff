// Stand-in for the Revit API (Autodesk.Revit.DB): the temporary modes of a view, such as revealing
// hidden elements, which no view of a model file is in.
namespace Autodesk.Revit.DB
{
    public class TemporaryViewModes
    {
        public bool RevealHiddenElements => false;
    }
}
