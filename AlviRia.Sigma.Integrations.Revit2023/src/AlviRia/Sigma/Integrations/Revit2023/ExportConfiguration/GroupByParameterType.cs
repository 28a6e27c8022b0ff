/*
 * Kinds of grouping key for exported elements: built-in element properties, a named parameter,
 * fixed text, or pattern matching; Undefined is value 0.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration
{
    public enum GroupByParameterType
    {
        Undefined,
        Level,
        Category,
        Family,
        Group,
        ObjectType,
        PhaseCreated,
        PhaseDemolished,
        NamedParameter,
        FixedText,
        ContainsNumber,
        RegEx,
        RegExAdv
    }
}
