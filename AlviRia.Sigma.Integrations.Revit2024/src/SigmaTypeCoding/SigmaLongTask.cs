namespace AlviRia.Sigma.Integrations.Revit2024.SigmaTypeCoding
{
    public enum SigmaTypeCodingAction
    {
        Initialize,
        Subscribe,
        ApplyCoding,
        RemoveCoding,
        SetSelected,
        SetVisibity,
        SetTracking,
        AddParameters,
        SetSigmaLinkField,
        SetUpdateAfterExport,
        Finalize,
        /// <summary>
        /// 99 keeps the exception action clear of the sequential actions before it.
        /// </summary>
        HandleException = 99,
    }

    /// <summary>
    /// SigmaTypeCodingScope - determines if the SigmaLink is applied to the whole object type (no matter how many instances of that type), or to elements, which are selected - typically for user to highligh some instances of element in his model.
    /// </summary>
    public enum SigmaTypeCodingScope
    {
        ObjectType,
        Instance,
    }
    /// <summary>
    /// Summary of the grid's checkbox state; Empty means no rows, distinct from None where rows
    /// exist but none are checked.
    /// </summary>
    public enum SigmaTypeCodingSelected
    {
        Empty,          // Grid is Empty
        None,           // All checkboxes are false
        Some,           // Mixture of stuff is checked
        All,            // All of them are checked
        Unique          // Only one is selected
    }

}
