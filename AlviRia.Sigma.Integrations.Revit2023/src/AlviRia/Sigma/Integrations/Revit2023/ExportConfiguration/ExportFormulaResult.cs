/*
 * Result codes of formula validation, as returned by IRevitImportElement.ValidateFormula; IsValid,
 * value 0, is the only success code.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration
{
#pragma warning disable 1591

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
