/*
 * Boolean with an unset state; Undefined is zero, so it is the default value.
 */
namespace AlviRia.Sigma.Integrations.Revit2026
{
    public enum TristateBool
    {
        False = -1,

        Undefined = 0,

        True = 1
    }
}
