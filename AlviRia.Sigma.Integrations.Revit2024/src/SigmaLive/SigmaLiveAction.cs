using AlviRia.Sigma.Data;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaLive
{
    public enum SigmaLiveAction
    {
        /// <summary>
        /// triggered by changing element selection on active document
        /// </summary>
        SelectElements,

        /// <summary>
        /// triggered when the Update button is clicked
        /// </summary>
        UpdateFileName,

        /// <summary>
        /// Kept at 99 like the other action enums, leaving room for new actions below it.
        /// </summary>
        HandleException = 99,
    }
}
