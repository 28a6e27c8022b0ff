/*
 * Result of an update check, handed together with a URL to UpdateAvailableResultDelegate
 * callbacks.
 */
namespace AlviRia.Sigma.Integrations.Revit2023
{
    public enum UpdateAvailableResult
    {
        CouldNotConnect,
        UpdateAvailable,
        NoUpdateAvailable
    }

    public delegate void UpdateAvailableResultDelegate(UpdateAvailableResult result, string url);
}
