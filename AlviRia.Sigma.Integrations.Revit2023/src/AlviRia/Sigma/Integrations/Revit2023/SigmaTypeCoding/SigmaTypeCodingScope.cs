/*
 * Sets whether type coding applies to object types or to instances, and states how much of a set
 * is selected, from Empty to Unique.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.SigmaTypeCoding
{
    public enum SigmaTypeCodingScope
    {
        ObjectType,
        Instance
    }

    public enum SigmaTypeCodingSelected
    {
        Empty,
        None,
        Some,
        All,
        Unique
    }
}
