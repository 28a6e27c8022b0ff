/*
 * Selection states for type coding, with Empty as the zero default.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.SigmaTypeCoding
{
    public enum SigmaTypeCodingSelected { Empty, None, Some, All, Unique}
}
