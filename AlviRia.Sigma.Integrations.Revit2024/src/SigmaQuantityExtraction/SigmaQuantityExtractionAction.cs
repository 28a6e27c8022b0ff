/*
 * Action codes for quantity extraction: Initialize to Finalize are 0 to 3, and HandleException is
 * 99.
 */
using AlviRia.Sigma.Data;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2024.SigmaQuantityExtraction
{
    public enum SigmaQuantityExtractionAction
    {
        Initialize,
        SetActiveItem,
        ApplyValues,
        Finalize,
        
        HandleException = 99,
    }
}
