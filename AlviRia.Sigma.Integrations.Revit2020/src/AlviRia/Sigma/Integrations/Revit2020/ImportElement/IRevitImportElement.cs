using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2026.ImportElement
{
    /// <summary>
    /// An implementation maps one model element onto a cost-estimate component under the export
    /// configuration.
    /// </summary>
    public interface IRevitImportElement
    {
        /// <summary>
        /// The object type for this import element
        /// </summary>
        ExportObjectType ObjectType { get; set; }

        /// <summary>
        /// Determines if an item should be added to it's parent or be the only child
        /// </summary>
        bool Itemize { get; set; }

        /// <summary>
        /// Fills the given component from the document according to the configuration. The
        /// buildLibrary flag selects library-building mode.
        /// </summary>
        void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary);

        /// <summary>
        /// Validate that a formula value is valid
        /// </summary>
        /// <param name="Value">The formula to validate</param>
        /// <returns>An enum indicating whether or not the formula is valid</returns>
        ExportFormulaResult ValidateFormula(string Value);
    }
}
