namespace AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding
{
    /// <summary>
    /// The options for counting selection in this rvt model.
    /// </summary>
    public enum SigmaTypeCodingSelected
    {
        /// <summary>
        /// Nothing is selected: all objects are false.
        /// </summary>
        Empty,

        /// <summary>
        /// None is selected: all objects are false.
        /// </summary>
        None,

        /// <summary>
        /// Some are selected: not all,... but not none, either!
        /// </summary>
        Some,

        /// <summary>
        /// All are selected: all objects are true.
        /// </summary>
        All,

        /// <summary>
        /// Only one is selected: all objects are true... well, 1 is.
        /// </summary>
        Unique
    }
}
