// Stand-in for the Revit API (Autodesk.Revit.Exceptions): the host's input/output failure.
namespace Autodesk.Revit.Exceptions
{
    public class IOException : System.Exception
    {
        internal IOException(string message) : base(message) { }
    }
}
