/*
 * Whether type coding applies per object type or per instance.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.SigmaTypeCoding
{
    public enum SigmaTypeCodingScope
    {
        ObjectType,
        Instance
    }
}
