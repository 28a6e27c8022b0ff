/*
 * Actions for the live link: select elements or update the file name; HandleException is fixed at
 * 99.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.SigmaLive
{
    public enum SigmaLiveAction
    {
        SelectElements,
        UpdateFileName,
        HandleException = 99
    }
}
