/*
 * Quantity-extraction action codes from Initialize at zero; HandleException fixed at 99.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.SigmaQuantityExtraction
{
    public enum SigmaQuantityExtractionAction
    {
        Initialize=0,
        SetActiveItem,
        ApplyValues,
        Finalize,
        HandleException = 99
    }
}
