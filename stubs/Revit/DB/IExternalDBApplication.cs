// Stand-in for the Revit API (Autodesk.Revit.DB): an add-in application without user interface,
// started and shut down by the host with its ControlledApplication.
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public enum ExternalDBApplicationResult { Succeeded = 0 }

    public interface IExternalDBApplication
    {
        ExternalDBApplicationResult OnStartup(ControlledApplication application);
        ExternalDBApplicationResult OnShutdown(ControlledApplication application);
    }
}
