namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    /// <summary>
    /// Export units to use when populating the Sigma element
    /// </summary>
    public enum ExportUnits
    {
        /// <summary>
        /// Uses the units from the document to pick an equivalent export unit type.
        /// </summary>
        Default = 0,

        /// <summary>
        /// No units
        /// </summary>
        Pcs = 1,

        /// <summary>
        /// Uses a formula to produce the value
        /// </summary>
        Formula = 2,

        /// <summary>
        /// Millimeter units
        /// </summary>
        mm = 3,

        /// <summary>
        /// Millimeter squared units
        /// </summary>
        mm2 = 4,

        /// <summary>
        /// Millimeter cubed units
        /// </summary>
        mm3 = 5,

        /// <summary>
        /// Meter units
        /// </summary>
        m = 6,

        /// <summary>
        /// Meter squared units
        /// </summary>
        m2 = 7,

        /// <summary>
        /// Meter cubed units
        /// </summary>
        m3 = 8,

        /// <summary>
        /// Feet units
        /// </summary>
        Feet = 9,

        /// <summary>
        /// Square feet units
        /// </summary>
        SquareFeet = 10,

        /// <summary>
        /// Cubic feet units
        /// </summary>
        CubicFeet = 11,

        /// <summary>
        /// Cubic yard units
        /// </summary>
        CubicYards = 12
    }
}
