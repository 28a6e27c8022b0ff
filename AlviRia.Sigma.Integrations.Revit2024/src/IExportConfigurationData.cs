using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2024.ElementProperties;
using static AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2024
{
    /// <summary>
    /// Contract a document-level export configuration holder fulfils, so the export, lookup and
    /// element update steps can run against it without knowing its concrete type.
    /// </summary>
    public interface IExportConfigurationData
    {
        /// <summary>
        /// Extensible storage used to load/save data for an entity
        /// </summary>
        SigmaExtensibleStorage ExtensibleStorage { get; set; }
        /// <summary>
        /// Populates categories (or families) from model.
        /// </summary>
        IEnumerable<Autodesk.Revit.DB.Element> PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly);

        /// <summary>
        /// Given export object type and group by parameter, returns Sigma linking filename stored for ElementProperty Look-up
        /// </summary>
        string GetLookupSigmaFileName(ExportObjectType objectType, GroupByParameter groupByParameter);
        
        /// <summary>
        /// Displays the element property lookup form
        /// </summary>
        LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType, GroupByParameter groupByParameter, string value);

        /// <summary>
        /// Material variant of the lookup form, keyed by the material rather than by object type
        /// and group-by parameter.
        /// </summary>
        LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value);

        /// <summary>
        /// Writes values from the given configuration back to elements in the model.
        /// </summary>
        void UpdateModelElements(ExportConfiguration.ExportConfiguration _config);
    }
}
