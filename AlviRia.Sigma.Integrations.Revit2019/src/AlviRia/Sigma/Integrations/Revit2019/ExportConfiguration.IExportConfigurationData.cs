using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2019.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2019.ImportElement;
using AlviRia.Sigma.Utilities;
using Autodesk.Revit.DB.Structure;
using AlviRia.Sigma.Core.Interfaces;
using AlviRia.Sigma.Integrations.Revit2019.User_Controls;

namespace AlviRia.Sigma.Integrations.Revit2019
{
    /// <summary>
    /// Field names of the extensible storage schema entry; renaming a member may break reading data
    /// already stored in models if names are used as keys.
    /// </summary>
    internal enum ExtensibleStorageField
    {
        esfGuid,
        esfConfigPath,
        esfConfigXML,
        esfFilename,
        esfDashboardActive,
        esfTypeCodingLibs,
        esfHideElements,
        esfReflectInTreeview,
        esfUpdateFromLibrary
    }

    /// <summary>
    /// Names of sub-fields kept per entry in the type coding library storage.
    /// </summary>
    internal enum ExtensibleStorageSubField
    {
        essfFileName,
        essfLinkCustomFieldId,
        essfLinkFieldName,
        essfUpdateAfterExport
    }

    /// <summary>
    /// Interface to access and manipulate the ExportConfiguration instance being worked on
    /// </summary>
    public interface IExportConfigurationData
    {
        SigmaExtensibleStorage ExtensibleStorage { get; set; }
        /// <summary>
        /// Populates the ExportConfiguration filters from the given category filters
        /// </summary>
        void PopulateFiltersFromModel(IList<ElementCategoryFilter> categoryFilters);

        /// <summary>
        /// Populates the ExportConfiguration with the categories of the model
        /// </summary>
        void PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config);

        /// <summary>
        /// Returns the lookup file name used for the given object type and grouping parameter.
        /// </summary>
        string GetLookupSigmaFileName(ExportObjectType objectType, ExportConfiguration.GroupByParameter groupByParameter);
        
        /// <summary>
        /// Displays the element properties lookup form to search for a related LookupFile to match with an ElementType
        /// </summary>
        LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType,
                                           ExportConfiguration.GroupByParameter groupByParameter,
                                           string value);
        /// <summary>
        /// Displays the element properties lookup form to search for a related LookupFile to match with a Material
        /// </summary>
        LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, 
                                           string value);

        /// <summary>
        /// validate and update all elements in the model by iterating through the Export Configuration
        /// </summary>
        void UpdateModelElements(ExportConfiguration.ExportConfiguration _config);
    }

    /// <summary>
    /// Undefined is zero so a default-initialised value means "not set", distinct from False (-1)
    /// and True (1).
    /// </summary>
    public enum TristateBool { False = -1, Undefined = 0, True = 1 }

    /// <summary>
    /// Outcome of an update check; CouldNotConnect keeps a failed check apart from "no update".
    /// </summary>
    public enum UpdateAvailableResult { CouldNotConnect, UpdateAvailable, NoUpdateAvailable }
    /// <summary>
    /// Receives the update check result together with a url, which may matter only when an update
    /// is available.
    /// </summary>
    public delegate void UpdateAvailableResultDelegate(UpdateAvailableResult result, string url);
}
