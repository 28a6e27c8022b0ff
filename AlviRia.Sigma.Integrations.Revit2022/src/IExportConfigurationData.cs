/*
 * Contract for an object that owns a storage instance and works between the model and an export
 * configuration: it collects model elements for a configuration, optionally only the selected
 * export elements, finds a lookup file name for an object type and grouping parameter, shows a
 * lookup form, and writes a configuration back to model elements.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    public interface IExportConfigurationData
    {   
        SigmaExtensibleStorage ExtensibleStorage { get; set; }
                   
        IEnumerable<Autodesk.Revit.DB.Element> PopulateCategoriesFromModel(
            ExportConfiguration.ExportConfiguration config,
            bool retrieveSelectedExportElementsOnly);

        string GetLookupSigmaFileName(
            ExportConfiguration.ExportObjectType objectType,
            ExportConfiguration.GroupByParameter groupByParameter);

        LookupFileForm DisplayElementPropertyLookupForm(
            ExportConfiguration.ExportObjectType objectType,
            ExportConfiguration.GroupByParameter groupByParameter,
            string value);

        /// <summary>
        /// Overload keyed by a material instead of an object type and grouping parameter; both
        /// overloads take a starting value and return a LookupFileForm.
        /// </summary>
        LookupFileForm DisplayElementPropertyLookupForm(
            ExportConfiguration.ExportMaterial material,
            string value);

        void UpdateModelElements(ExportConfiguration.ExportConfiguration _config);
    }
}
