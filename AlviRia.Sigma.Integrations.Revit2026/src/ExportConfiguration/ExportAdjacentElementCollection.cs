/*
 * Stores adjacent elements in a dictionary keyed by each element's own Id, and hands the added
 * element back to the caller.
 */
namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    /// <summary>
    /// Model for the export configuration file.
    /// </summary>
    public class ExportAdjacentElementCollection : System.Collections.Generic.Dictionary<int, ExportAdjacentElement>
    {
        public ExportAdjacentElement Add(ExportAdjacentElement adjacentElement)
        {
            // A duplicate Id makes base.Add throw, unlike the category collection, which replaces.
            base.Add(adjacentElement.Id, adjacentElement);
            return adjacentElement;
        }
    }
}
