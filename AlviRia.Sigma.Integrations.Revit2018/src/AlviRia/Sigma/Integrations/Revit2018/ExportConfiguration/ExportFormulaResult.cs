/*
 * Outcome of validating an export formula; IsValid is zero, the default.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration
{
    public enum ExportFormulaResult
    {
        IsValid,
        SyntaxError,
        InvalidUnit,
        UnknownParameter,
        MissingParameter,
        MissingOperator
    }
}
