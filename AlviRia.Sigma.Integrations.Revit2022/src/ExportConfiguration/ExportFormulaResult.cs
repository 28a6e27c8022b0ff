/*
 * Outcome codes of a formula check: IsValid is 0, and every other member names one kind of
 * failure.
 */
namespace AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration
{
    public enum ExportFormulaResult
    {
        IsValid,
        SyntaxError,
        InvalidUnit,
        UnknownParameter,
        MissingParameter,
        MissingOperator,
        DifferentUnits
    }
}
