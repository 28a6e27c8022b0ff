namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    /// <summary>
    /// The adjacency quantity field used to populate a value from an adjacent hosted elements quantity
    /// </summary>
    public enum ExportAdjacentElementQuantityFields
    {
        /// <summary>
        /// Undefined is invalid.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Uses the elements length.
        /// </summary>
        Length = 1,

        /// <summary>
        /// Uses the elements area.
        /// </summary>
        Area = 2
    }
}
