/*
 * Shared declarations for the Revit integration: keys for extensible-storage fields, action codes
 * for the type coding, quantity extraction, dashboard and live features, and export-configuration
 * enumerations, plus two interfaces. One interface supplies export data and the lookup forms; the
 * other lets import elements fill a component and check formulas. Warning 1591 (missing XML
 * documentation on public members) is turned off for the file, because most members here carry no
 * doc comments.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using AlviRia.Sigma.Data;

namespace AlviRia.Sigma.Integrations.Revit2021
{
    /// <summary>
    /// The members run from 0 for esfGuid to 8 for esfUpdateFromLibrary in declaration order, so
    /// inserting or reordering a member renumbers every later one.
    /// </summary>
    internal enum ExtensibleStorageField
    {
        esfGuid = 0,
        esfConfigPath,
        esfConfigXML,
        esfFilename,
        esfDashboardActive,
        esfTypeCodingLibs,
        esfHideElements,
        esfReflectInTreeview,
        esfUpdateFromLibrary,
    }

    /// <summary>
    /// The values run consecutively from 0 to 3 in declaration order.
    /// </summary>
    internal enum ExtensibleStorageSubField
    {
        essfFileName = 0,
        essfLinkCustomFieldId,
        essfLinkFieldName,
        essfUpdateAfterExport,
    }
    /// <summary>
    /// CouldNotConnect is the first member, so a default or uninitialized value of this type reads
    /// as CouldNotConnect.
    /// </summary>
    public enum UpdateAvailableResult { CouldNotConnect, UpdateAvailable, NoUpdateAvailable }
    /// <summary>
    /// Delivers an update-check outcome together with a url string.
    /// </summary>
    public delegate void UpdateAvailableResultDelegate(UpdateAvailableResult result, string url);
}

namespace AlviRia.Sigma.Integrations.Revit2021
{
    /// <summary>
    /// Interface to support testing with object substitutes instead of live Revit data.
    /// </summary>
    public interface IExportConfigurationData
    {
        SigmaExtensibleStorage ExtensibleStorage { get; set; }
        /// <summary>
        /// Read the elements from Revit that correspond with each export object.
        /// </summary>
        /// <param name="config">The export configuration.</param>
        /// <param name="retrieveSelectedExportElementsOnly">User preference re: selection of the full active view or just selected elements.</param>
        IEnumerable<Autodesk.Revit.DB.Element> PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly);
        string GetLookupSigmaFileName(ExportConfiguration.ExportObjectType objectType, ExportConfiguration.GroupByParameter groupByParameter);
        /// <summary>
        /// The two overloads differ only in what keys the lookup: an object type and grouping
        /// parameter, or an export material. Both take the current value and return the form.
        /// </summary>
        ElementProperties.LookupFileForm DisplayElementPropertyLookupForm(ExportConfiguration.ExportObjectType objectType, ExportConfiguration.GroupByParameter groupByParameter, string value);
        ElementProperties.LookupFileForm DisplayElementPropertyLookupForm(ExportConfiguration.ExportMaterial material, string value);
        void UpdateModelElements(ExportConfiguration.ExportConfiguration _config);
    }

    #region SigmaWizard
    namespace SigmaWizard
    {
        public enum WizardResult
        {
            Completed = 0,
            RunAutomatic = 1,
            OpenAdvancedSettings = 2
        }
        public enum WizardScope
        {
            SelectedElements = 0,
            AllElements = 1
        }
    }
    #endregion

    #region SigmaTypeCoding
    namespace SigmaTypeCoding
    {
        /// <summary>
        /// Initialize through Finalize take the values 0 to 10 in order, while HandleException is
        /// pinned at 99 so its number does not move when members are inserted before Finalize.
        /// </summary>
        public enum SigmaTypeCodingAction
        {
            Initialize = 0,
            Subscribe,
            ApplyCoding,
            RemoveCoding,
            SetSelected,
            SetVisibity,
            SetTracking,
            AddParameters,
            SetSigmaLinkField,
            SetUpdateAfterExport,
            Finalize,
            HandleException = 99
        }

        public enum SigmaTypeCodingScope
        {
            ObjectType = 0,
            Instance = 1,
        }
        /// <summary>
        /// Empty (0) is separate from None (1), so a default value is Empty rather than None.
        /// </summary>
        public enum SigmaTypeCodingSelected
        {
            Empty = 0,
            None,
            Some,
            All,
            Unique
        }
    }
    #endregion

    #region SigmaQuantityExtraction
    namespace SigmaQuantityExtraction
    {
        /// <summary>
        /// Finalize is 3 and HandleException is pinned at 99.
        /// </summary>
        public enum SigmaQuantityExtractionAction
        {
            Initialize = 0,
            SetActiveItem,
            ApplyValues,
            Finalize,
            HandleException = 99
        }
    }
    #endregion

    #region SigmaDashboard
    namespace SigmaDashboard
    {
        /// <summary>
        /// Finalize is 5 and HandleException is pinned at 99.
        /// </summary>
        public enum SigmaDashboardAction
        {
            Initialize = 0,
            LoadCollectionData,
            SetGraphDataSource,
            Recalculate,
            VisibilityChanged,
            Finalize,
            HandleException = 99
        }
    }
    #endregion

    #region SigmaLive
    namespace SigmaLive
    {
        /// <summary>
        /// SelectElements is 0, UpdateFileName is 1 and HandleException is pinned at 99.
        /// </summary>
        public enum SigmaLiveAction
        {
            SelectElements = 0,
            UpdateFileName,
            HandleException = 99
        }
    }
    #endregion
}

namespace AlviRia.Sigma.Integrations.Revit2021.ImportElement
{

    public interface IRevitImportElement
    {
        ExportConfiguration.ExportObjectType ObjectType { get; set; }
        /// <summary>
        /// When true, this element should be visible for selection/refresh/re-export.
        /// Otherwise, the element is subordinate and does not appear in treeviews and
        /// is automatically included as part of its dependent element.
        /// </summary>
        bool Itemize { get; set; }
        /// <summary>
        /// Fills the given component from this element, using the Revit document and the export
        /// configuration. The flag says whether a library is being built.
        /// </summary>
        void PopulateSigmaComponent(ComponentElement component, Autodesk.Revit.DB.Document document, AlviRia.Sigma.Integrations.Revit2021.ExportConfiguration.ExportConfiguration config, bool buildLibrary);
        /// <summary>
        /// Checks a formula string and reports the outcome as one of the ExportFormulaResult codes.
        /// </summary>
        ExportConfiguration.ExportFormulaResult ValidateFormula(string Value);
    }
}

namespace AlviRia.Sigma.Integrations.Revit2021.ExportConfiguration
{

    public enum ExportAdjacentElementQuantityFields
    {
        Undefined = 0,
        Length,
        Area,
    }

    /// <summary>
    /// IsValid is the first member and therefore 0, so an unassigned result compares equal to
    /// IsValid.
    /// </summary>
    public enum ExportFormulaResult
    {
        IsValid,
        SyntaxError,
        InvalidUnit,
        UnknownParameter,
        MissingParameter,
        MissingOperator,
        DifferentUnits
    }

    public enum ExportMaterialQuantityFields
    {
        Undefined = 0,
        Area,
        Volume
    }

    /// <summary>
    /// Default is 0 and the other units count up to CubicYards at 12. The list mixes piece counts,
    /// formulas, metric units and imperial units.
    /// </summary>
    public enum ExportUnits
    {
        Default = 0,
        Pcs,
        Formula,
        mm,
        mm2,
        mm3,
        m,
        m2,
        m3,
        Feet,
        SquareFeet,
        CubicFeet,
        CubicYards
    }

    /// <summary>
    /// Undefined is 0 and RegExAdv is 12, with the values following declaration order.
    /// </summary>
    public enum GroupByParameterType
    {
        Undefined = 0,
        Level,
        Category,
        Family,
        Group,
        ObjectType,
        PhaseCreated,
        PhaseDemolished,
        NamedParameter,
        FixedText,
        ContainsNumber,
        RegEx,
        RegExAdv
    }
}

namespace Ralvavan.Windows.Forms
{
    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}

namespace AlviRia.Sigma.Integrations.Revit2021
{
    /// <summary>
    /// The sign carries the truth value, False at -1 and True at 1, so the default value 0 means
    /// Undefined.
    /// </summary>
    public enum TristateBool
    {
        False = -1,
        Undefined = 0,
        True = 1
    }
}
