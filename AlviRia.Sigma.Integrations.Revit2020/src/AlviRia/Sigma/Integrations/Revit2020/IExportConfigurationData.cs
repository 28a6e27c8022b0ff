using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2020.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2020
{
    /// <summary>
    /// Interface used to handle export configuration objects from calls by other applications
    /// </summary>
    public interface IExportConfigurationData
    {
        /// <summary>
        /// The extensible storage for data read from or written to the model
        /// </summary>
        SigmaExtensibleStorage ExtensibleStorage { get; set; }

        /// <summary>
        /// Fill the available filters from the document
        /// </summary>
        void PopulateFiltersFromModel(IList<ElementCategoryFilter> categoryFilters);

        /// <summary>
        /// Fill the available elements and filters from the document
        /// </summary>
        /// <param name="config">The parent configuration object</param>
        void PopulateCategoriesFromModel(AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration.ExportConfiguration config);
        
        /// <summary>
        /// Return the Sigma file name from the lookup file that corresponds to the passed parameter name and
        /// value or null if a lookup file value cannot be found.
        /// </summary>
        /// <param name="objectType">The object type being changed</param>
        /// <param name="groupByParameter">The parameter associated with the object type being changed</param>
        /// <returns>The cost catalog name or null</returns>
        string GetLookupSigmaFileName(ExportObjectType objectType, GroupByParameter groupByParameter);

        /// <summary>
        /// Display the form for viewing and modifying lookup file values
        /// </summary>
        /// <param name="objectType">The object type whose parameter was changed</param>
        /// <param name="groupByParameter">The parameter that was changed</param>
        /// <param name="value">The current value</param>
        /// <returns>The form or null if the parameter cannot be matched in the lookup</returns>
        LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType, GroupByParameter groupByParameter, string value);

        /// <summary>
        /// Display the form for viewing and modifying lookup file values for materials
        /// </summary>
        /// <param name="material">The material whose value was changed</param>
        /// <param name="value">The current value</param>
        /// <returns>The form or null if the parameter cannot be matched in the lookup</returns>
        LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value);

        /// <summary>
        /// Update all model elements
        /// </summary>
        /// <param name="_config">The configuration object to update</param>
        void UpdateModelElements(ExportConfiguration.ExportConfiguration _config);
    }
}
