namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    /// <summary>
    /// Various results that can be obtained when testing a formula to see if it is valid
    /// </summary>
    public enum ExportFormulaResult
    {
        /// <summary>
        /// Result is valid
        /// </summary>
        IsValid = 0,

        /// <summary>
        /// Result is not valid because of a syntax error.
        /// </summary>
        SyntaxError = 1,

        /// <summary>
        /// An invalid unit is part of the formula
        /// </summary>
        InvalidUnit = 2,

        /// <summary>
        /// An unknown parameter is part of the formula
        /// </summary>
        UnknownParameter = 3,

        /// <summary>
        /// A parameter value in the formula is missing
        /// </summary>
        MissingParameter = 4,

        /// <summary>
        /// A mathematical operator is missing
        /// </summary>
        MissingOperator = 5,

        /// <summary>
        /// Units are different and cannot be used in a mathematical operation
        /// </summary>
        DifferentUnits = 6
    }
}
