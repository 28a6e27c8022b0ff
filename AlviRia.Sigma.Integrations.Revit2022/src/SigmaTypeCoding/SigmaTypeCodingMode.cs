/*
 * Two enums: a coding scope, either ObjectType (0) or Instance, and a selection state running from
 * Empty (0) to Unique.
 */
namespace AlviRia.Sigma.Integrations.Revit2022.SigmaTypeCoding
{
    public enum SigmaTypeCodingScope
    {
        ObjectType = 0,
        Instance
    }

    public enum SigmaTypeCodingSelected
    {
        Empty = 0,
        None,
        Some,
        All,
        Unique
    }
}
