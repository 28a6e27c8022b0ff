/*
 * Names the quantity extraction actions from Initialize to Finalize, plus an exception action.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using AlviRia.Sigma.Connect;
using AlviRia.Sigma.Utilities;
using AlviRia.Sigma.Core.Interfaces;

namespace AlviRia.Sigma.Integrations.Revit2019.SigmaQuantityExtraction
{
    public enum SigmaQuantityExtractionAction
    {
        Initialize,
        SetActiveItem,
        ApplyValues,
        Finalize,
        /// <summary>
        /// Stays 99 however many actions precede it.
        /// </summary>
        HandleException = 99
    }
}
