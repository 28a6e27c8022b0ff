/*
 * Element wrapper that fills a Sigma ComponentElement from a Revit document under an export
 * configuration, and checks quantity formulas, returning an ExportFormulaResult code.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2023.ImportElement
{
    public interface IRevitImportElement
    {
        ExportObjectType ObjectType { get; set; }
        bool Itemize { get; set; }

        void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary);
        ExportFormulaResult ValidateFormula(string Value);
    }
}
