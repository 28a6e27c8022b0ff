/*
 * Contract for elements that fill a ComponentElement from a Revit Document using an export
 * configuration, and that check formula text, returning an ExportFormulaResult.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2018.ImportElement
{
    public interface IRevitImportElement
    {
        ExportObjectType ObjectType { get; set; }
        bool Itemize { get; set; }

        void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary);
        ExportFormulaResult ValidateFormula(string Value);
    }
}
