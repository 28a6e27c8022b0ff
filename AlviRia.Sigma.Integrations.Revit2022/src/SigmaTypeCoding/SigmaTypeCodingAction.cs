/*
 * Type-coding actions run by position from Initialize (0) to Finalize (10); HandleException stays
 * 99 whatever members are inserted before it.
 */
namespace AlviRia.Sigma.Integrations.Revit2022.SigmaTypeCoding
{
    public enum SigmaTypeCodingAction
    {
        Initialize = 0,
        Subscribe,
        ApplyCoding,
        RemoveCoding,
        SetSelected,
        SetVisibity,
        SetTracking,
        AddParameters,
        SetSigmaLinkField,
        SetUpdateAfterExport,
        Finalize,

        HandleException = 99
    }
}
