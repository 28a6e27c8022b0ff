namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// CouldNotConnect is kept apart from NoUpdateAvailable so that a failed check is never
    /// reported as being up to date.
    /// </summary>
    public enum UpdateAvailableResult
    {
        /// <summary>
        /// Could not connect to the cost catalog server.
        /// </summary>
        CouldNotConnect,

        /// <summary>
        /// There is an update available.
        /// </summary>
        UpdateAvailable,

        /// <summary>
        /// There is no update available.
        /// </summary>
        NoUpdateAvailable
    }
}
