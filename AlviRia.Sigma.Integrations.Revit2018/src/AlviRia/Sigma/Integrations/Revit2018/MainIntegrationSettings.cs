/*
 * Settings types: a tristate flag whose default is Undefined (zero), update-check outcomes, and a
 * callback taking an outcome and a URL.
 */
namespace AlviRia.Sigma.Integrations.Revit2018
{
    public enum TristateBool
    {
        False = -1,
        Undefined = 0,
        True = 1
    }

    public enum UpdateAvailableResult
    {
        CouldNotConnect,
        UpdateAvailable,
        NoUpdateAvailable
    }
    
    public delegate void UpdateAvailableResultDelegate(UpdateAvailableResult result, string url);
}
