/*
 * A three-way flag: False is -1, Undefined 0 and True 1, so the default value is Undefined.
 */
namespace AlviRia.Sigma.Integrations.Revit2022
{
    #region Definitions

    public enum TristateBool
    {
        False   = -1,
        Undefined   =   0,
        True    =   1
    }

    #endregion
}
