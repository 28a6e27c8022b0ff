using System;
using AlviRia.Sigma.Data;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2019.ImportElement
{
    /// <summary>
    /// Provides access to the Element being processed 
    /// </summary>
    public interface IRevitImportElement
    {
        /// <summary>
        /// ExportObjectType of the element
        /// </summary>
        ExportObjectType ObjectType { get; set; }

        /// <summary>
        /// Should the element be itemized?
        /// </summary>
        bool Itemize { get; set; }
        
        /// <summary>
        /// Populates the Sigma Component
        /// </summary>
        void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary);

        /// <summary>
        /// Checks a formula string and reports the first problem found as an ExportFormulaResult.
        /// </summary>
        ExportFormulaResult ValidateFormula(String Value);
    }
}
