using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction
{
    internal partial class SigmaQuantityExtractionEventHandler
    {
        /// <summary>
        /// Sends the quantity and unit chosen in the window to the item that is active in Sigma.
        /// </summary>
        private void ApplyQuantityExtraction()
        {
            ISigmaItem item = _project?.ActiveItem;
            if (item == null || modelessWindow == null)
            {
                return;
            }

            item["Quantity"] = modelessWindow.SelectedQuantity;
            item["Unit"] = modelessWindow.SelectedUnit;
        }
    }
}
