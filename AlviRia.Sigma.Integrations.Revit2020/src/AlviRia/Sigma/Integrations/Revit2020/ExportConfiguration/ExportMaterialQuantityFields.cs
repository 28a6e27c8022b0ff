namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    /// <summary>
    /// The material quantity field used to populate a value from a material quantity
    /// </summary>
    public enum ExportMaterialQuantityFields
    {
        /// <summary>
        /// Undefined is invalid.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Uses the material area.
        /// </summary>
        Area = 1,

        /// <summary>
        /// Uses the material volume.
        /// </summary>
        Volume = 2
    }
}
