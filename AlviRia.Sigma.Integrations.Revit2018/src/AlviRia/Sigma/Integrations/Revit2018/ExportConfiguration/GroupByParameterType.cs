/*
 * Sources an export grouping can use: model properties such as level or phase, a named parameter,
 * fixed text, or regex matching; Undefined is the default.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration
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
