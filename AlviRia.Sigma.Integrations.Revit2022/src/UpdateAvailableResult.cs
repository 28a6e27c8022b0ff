/*
 * An enum of update-check outcomes and a callback delegate that takes one outcome plus a url
 * string.
 */
namespace AlviRia.Sigma.Integrations.Revit2022
{
    public enum UpdateAvailableResult
    {
        CouldNotConnect,
        UpdateAvailable,
        NoUpdateAvailable
    }

    public delegate void UpdateAvailableResultDelegate(UpdateAvailableResult result, string url);
}
