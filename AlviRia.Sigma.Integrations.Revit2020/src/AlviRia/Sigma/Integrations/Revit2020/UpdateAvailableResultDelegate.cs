namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// Delegate to ask for when IsDataUpdateAvailable is finished to update the GUI.
    /// </summary>
    public delegate void UpdateAvailableResultDelegate(UpdateAvailableResult result, string url);
}
