/*
 * Live actions: SelectElements is zero, UpdateFileName one, HandleException fixed at 99.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.SigmaLive
{
    public enum SigmaLiveAction
    {
        SelectElements = 0,
        UpdateFileName,
        HandleException = 99
    }
}
