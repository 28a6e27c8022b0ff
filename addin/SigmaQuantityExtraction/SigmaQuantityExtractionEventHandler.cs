using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction
{
    internal partial class SigmaQuantityExtractionEventHandler
    {
        /// <summary>
        /// Sends the quantity and unit chosen in the window to the item that is active in Sigma; the
        /// window says so when no item is active.
        /// </summary>
        private void ApplyQuantityExtraction()
        {
            ISigmaItem item = _project?.ActiveItem;
            if (item == null)
            {
                modelessWindow.ShowMessage("Please select a component in Sigma.");
                return;
            }

            item["Quantity"] = modelessWindow.SelectedQuantity;
            item["Unit"] = modelessWindow.SelectedUnit;
        }
    }
}
