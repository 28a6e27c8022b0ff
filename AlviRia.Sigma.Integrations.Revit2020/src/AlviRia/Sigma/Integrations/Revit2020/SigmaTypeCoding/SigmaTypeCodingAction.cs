namespace AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding
{
    /// <summary>
    /// Supported Sigma type coding actions
    /// </summary>
    public enum SigmaTypeCodingAction
    {
        /// <summary>
        /// Existing numbers must stay stable. New actions go before Finalize or take free values,
        /// while 99 stays reserved.
        /// </summary>
        Initialize = 0,
        Subscribe = 1,
        ApplyCoding = 2,
        RemoveCoding = 3,
        SetSelected = 4,
        SetVisibity = 5,
        SetTracking = 6,
        /// <summary>
        /// Used to add the Sigma parameters into the model
        /// </summary>
        AddParameters = 7,
        /// <summary>
        /// Used to set the link field in the Revit model from a form in the client
        /// </summary>
        SetSigmaLinkField = 8,
        SetUpdateAfterExport = 9,
        Finalize = 10,
        /// <summary>
        /// Used when an exception was raised and needs to be evaluated by the application
        /// </summary>
        HandleException = 99,
    }
}
