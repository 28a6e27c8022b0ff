/*
 * Type-coding action codes counted from Initialize at zero to Finalize; HandleException stays 99
 * when actions are inserted.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.SigmaTypeCoding
{
    public enum SigmaTypeCodingAction
    {
        Initialize=0,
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
