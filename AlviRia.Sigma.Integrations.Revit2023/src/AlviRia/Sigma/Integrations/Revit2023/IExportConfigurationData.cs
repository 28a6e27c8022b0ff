/*
 * Contract between an export configuration and the Revit model: it gathers model elements for a
 * configuration, looks up Sigma file names, shows lookup forms for grouping values or materials,
 * and writes results back to model elements.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2023.ElementProperties;

namespace AlviRia.Sigma.Integrations.Revit2023
{
    public interface IExportConfigurationData
    {
        SigmaExtensibleStorage ExtensibleStorage { get; set; }
        IEnumerable<Autodesk.Revit.DB.Element> PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly);
        string GetLookupSigmaFileName(ExportObjectType objectType, GroupByParameter groupByParameter);
        LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType, GroupByParameter groupByParameter, string value);
        /// <summary>
        /// Overload for a material value, used in place of an object type plus grouping parameter.
        /// </summary>
        LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value);
        void UpdateModelElements(ExportConfiguration.ExportConfiguration _config);
    }
}
