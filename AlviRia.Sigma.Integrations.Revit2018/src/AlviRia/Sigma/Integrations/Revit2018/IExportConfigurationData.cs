using System.Collections.Generic;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2018.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2018
{
    /// <summary>
    /// Model-facing operations the export configuration needs, kept behind an interface so the
    /// configuration code need not reach into the model directly.
    /// </summary>
    public interface IExportConfigurationData
    {
        SigmaExtensibleStorage ExtensibleStorage { get; set; }
        
        /// <summary>
        /// Popuate Filter FormControlItems with Filter Items from Model (Read-Only)
        /// </summary>
        /// <param name="categoryFilters">Category Filter within Revit Model</param>
        void PopulateFiltersFromModel(IList<ElementCategoryFilter> categoryFilters);

        /// <summary>
        /// Populate Settings with Configuration Items from Model that
        /// are not stored within Config XML (Read-Only)
        /// </summary>
        /// <param name="config">ExportConfiguration to be populated</param>
        void PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config);

        /// <summary>
        /// Get Lookup Filename
        /// </summary>
        /// <returns>Lookup Filename</returns>
        string GetLookupSigmaFileName(ExportObjectType objectType, GroupByParameter groupByParameter);

        /// <summary>
        /// Opens the lookup form for an object type grouped by the given parameter, starting from
        /// the current value.
        /// </summary>
        LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType
            , GroupByParameter groupByParameter, string value);

        /// <summary>
        /// Overload for a material rather than an object type and grouping.
        /// </summary>
        LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value);
        
        /// <summary>
        /// Update Model Objects (Subscriptions &amp; TypeCoding)
        /// </summary>
        void UpdateModelElements(ExportConfiguration.ExportConfiguration _config);
    }
}
