/*
 * Defines what an imported element exposes: its object type, an itemize flag, filling a Sigma
 * component from a Revit document and configuration, and checking a formula.
 */
using System.Xml.Serialization;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2024.ImportElement
{
    public interface IRevitImportElement
    {
        ExportObjectType ObjectType { get; set; }
        bool Itemize { get; set; }
        void PopulateSigmaComponent(ComponentElement component, Autodesk.Revit.DB.Document document, AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration.ExportConfiguration config, bool buildLibrary);
        ExportFormulaResult ValidateFormula(string Value);
    }
}
