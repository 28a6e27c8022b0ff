/*
 * Contract for an import element tied to an export object type: it fills a Sigma ComponentElement
 * from a Revit document under a configuration, optionally building a library, and checks formula
 * text, returning an ExportFormulaResult.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2022.ImportElement
{
    public interface IRevitImportElement
    { 
        ExportObjectType ObjectType { get; set; }

        // Properties
        bool Itemize { get; set; }

        // Standard Methods
        void PopulateSigmaComponent(
            ComponentElement component,
            Document document,
            ExportConfiguration.ExportConfiguration config,
            bool buildLibrary);

        ExportFormulaResult ValidateFormula(string Value);
    }
}
