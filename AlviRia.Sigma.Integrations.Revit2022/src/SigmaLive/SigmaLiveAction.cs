/*
 * SelectElements is 0 and UpdateFileName is 1; HandleException is pinned at 99.
 */
namespace AlviRia.Sigma.Integrations.Revit2022.SigmaLive
{
    public enum SigmaLiveAction
    {
        SelectElements = 0,
        UpdateFileName,

        HandleException = 99
    }
}
