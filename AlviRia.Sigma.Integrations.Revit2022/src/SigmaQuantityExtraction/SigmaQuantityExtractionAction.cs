/*
 * Initialize through Finalize take values 0 to 3; HandleException is pinned at 99.
 */
namespace AlviRia.Sigma.Integrations.Revit2022.SigmaQuantityExtraction
{
    public enum SigmaQuantityExtractionAction
    {
        Initialize = 0,
        SetActiveItem,
        ApplyValues,
        Finalize,

        HandleException = 99
    }

}
