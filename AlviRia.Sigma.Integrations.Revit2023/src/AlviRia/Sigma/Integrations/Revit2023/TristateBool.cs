/*
 * Three-state flag where the default value 0 is Undefined, with False at -1 and True at 1.
 */
namespace AlviRia.Sigma.Integrations.Revit2023
{
    public enum TristateBool
    {
        False = -1,
        Undefined = 0,
        True = 1
    }
}
