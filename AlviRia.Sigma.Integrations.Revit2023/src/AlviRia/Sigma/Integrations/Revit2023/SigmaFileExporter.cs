/*
 * Exports the elements of the active Revit model into a Sigma cost file, updating an existing
 * file, starting from a template, or writing a new file or project library. Export finds or
 * creates the data source that ties components to this model, turns each collected element into a
 * component, hangs it under a parent chain built from the cost breakdown structure, and adds
 * custom fields, material children and room wall and floor components before saving. External ids
 * that are not met again are returned as deleted, and DeleteComponentsFromSigmaFile removes them
 * in a later call. _sigmaFile, _repository and exportMappings are shared by every step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.Helpers;
using AlviRia.Sigma.Integrations.Revit2026.ImportElement;
using AlviRia.Sigma.Model;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;
using Level = Autodesk.Revit.DB.Level;
using Material = Autodesk.Revit.DB.Material;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// One instance serves one export. The constructor fixes the target file name and file type,
    /// and Export then fills and saves _sigmaFile, so the library choice made at construction
    /// decides how every element is decomposed.
    /// </summary>
    public class SigmaFileExporter
    {
        /// <summary>
        /// Provider type written onto newly created data sources, and used as the type filter when
        /// looking for this model's data source in an existing file.
        /// </summary>
        public static string RevitExternalDataProviderTypeName = "Autodesk Revit";
        private readonly SigmaFileRepository _repository;
        /// <summary>
        /// Starts as the repository's default file. Export replaces it with the loaded target file
        /// or the template, and DeleteComponentsFromSigmaFile replaces it with the reloaded file.
        /// </summary>
        private SigmaFile _sigmaFile;
        private readonly string _sigmaFileName;
        private readonly ExportConfiguration.ExportConfiguration _config;
        /// <summary>
        /// Copied from RevitUtilities.AllProjectParameters inside Export. SetExportMappings
        /// iterates it when all parameters are exported, so that path needs Export to have filled
        /// it first.
        /// </summary>
        private List<string> projectParameters;

        // String list of family instance parameters
        private readonly List<string> familyInstanceParameters = new List<string> {"Family", "Room", "FromRoom", "ToRoom"};

        // String list of standard parameters
        private readonly List<string> standardParameters = new List<string>
        {
            "Level",
            "ObjectType",
            "PhaseCreated",
            "PhaseDemolished",
            "Category",
            "Direction"
        };

        /// <summary>
        /// The default file from the repository is the starting point. Export replaces it when the
        /// target file or an enabled template exists.
        /// </summary>
        public SigmaFileExporter(
            ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            _repository = new SigmaFileRepository();
            _sigmaFile = _repository.CreateDefaultSigmaFile();
            _sigmaFileName = config.SigmaFileName;
            _config = config;

            // Library mode changes three things together. The cost breakdown structure is set for
            // the project library, the file type becomes Library (which Export reads to decompose
            // types), and the output goes to the library file name instead of the Sigma file name.
            if (buildLibrary)
            {
                ImportExportFormUtils.SetCostBreakdownStructureForProjectLibrary(_config);
                _sigmaFile.FileType = SigmaFileFileType.Library;
                _sigmaFileName = _config.LibraryFileName;
            }
        }

        /// <summary>
        /// Maps a custom field key to the parameter name or special token it is read from. With
        /// ExportAllParameters it grows across elements and is never cleared, so later elements
        /// also see keys taken from earlier ones. Otherwise it is replaced by the configured
        /// mapping dictionary itself.
        /// </summary>
        private Dictionary<string, string> exportMappings = new Dictionary<string, string>();

        #region Logging

        /// <summary>
        /// Writes one "name: value" line for an element-valued property, printing "null" when the
        /// property holds no element.
        /// </summary>
        private void WriteElementPropertyName(string name, Element elementProperty, StreamWriter sw)
        {
            if (elementProperty == null)
            {
                sw.WriteLine($"{name}: null");
                return;
            }

            sw.WriteLine($"{name}: {elementProperty.Name}");
        }

        /// <summary>
        /// Same line format for id-valued properties. Any non-null id is printed through its
        /// ToString, including ids that refer to no element.
        /// </summary>
        private void WriteElementPropertyName(string name, ElementId elementProperty, StreamWriter sw)
        {
            if (elementProperty == null)
            {
                sw.WriteLine($"{name}: null");
                return;
            }

            sw.WriteLine($"{name}: {elementProperty}");
        }

        /// <summary>
        /// Pairs the id and text that the cost breakdown code uses for one grouping level. Value
        /// becomes the parent component's name, and Id, as text, becomes its external id. For
        /// text-derived levels Id is the hash of the text, so equal texts give equal ids.
        /// </summary>
        private class RevitElementInfo
        {
            public int Id { get; set; }
            public string Value { get; set; }

            public RevitElementInfo(int id, string value)
            {
                Id = id;
                Value = value;
            }
        }

        #endregion

        #region Export Utilities

        /// <summary>
        /// Appends an element to two logs. The summary log gets one tab-separated row (name,
        /// category, .NET type, id). The detailed log gets a block with the properties and
        /// parameters of the element, its type, its category and, for family instances, its symbol.
        /// A null summary log means this kind of logging is off; the detailed log is opened
        /// together with it, so only the summary log is tested.
        /// </summary>
        private void WriteRevitElement(Element element, StreamWriter log, StreamWriter detailedLog)
        {
            if (log == null)
            {
                return;
            }

            detailedLog.WriteLine();
            string elementName;
            // Reading the name or the category can throw for some elements, so each falls back to
            // "?" and logging never aborts the export.
            try
            {
                elementName = element.Name;
            }
            catch (Exception)
            {
                elementName = "?";
            }

            string elementCategory;
            try
            {
                elementCategory = element.Category == null ? "" : element.Category.Name;
            }
            catch (Exception)
            {
                elementCategory = "?";
            }

            log.WriteLine($"{elementName}\t{elementCategory}\t{element.GetType().FullName}" +
                          $"\t{element.Id.IntegerValue}");
            var logLine =
                $"{elementName} (Category: {elementCategory} - Type: {element.GetType().FullName})";
            detailedLog.WriteLine(logLine);
            // Underlines the heading with one dash per character; a 40-character heading gets 40
            // dashes.
            for (var i = 0; i < logLine.Length; i++)
            {
                detailedLog.Write("-");
            }

            detailedLog.WriteLine();

            // The element's type, or null when the type id leads to no ElementType. It is reused
            // for the ObjectType line and for the type parameter section below.
            var type = element.Document.GetElement(element.GetTypeId()) as ElementType;

            detailedLog.WriteLine($"Id: {element.Id.IntegerValue}");
            WriteElementPropertyName("DesignOption", element.DesignOption, detailedLog);
            WriteElementPropertyName("Group", element.GroupId, detailedLog);
            WriteElementPropertyName("Level", element.LevelId, detailedLog);
            WriteElementPropertyName("ObjectType", type, detailedLog);
            WriteElementPropertyName("PhaseCreated", element.CreatedPhaseId, detailedLog);
            WriteElementPropertyName("PhaseDemolished", element.DemolishedPhaseId, detailedLog);
            detailedLog.WriteLine();

            // Parameters without a definition are skipped, because their name and data type are
            // read from the definition.
            foreach (Parameter parameter in element.Parameters)
            {
                if (parameter.Definition != null)
                {
                    var parameterName = parameter.Definition.Name;
                    var parameterValue = RevitUtilities.GetParameterValue(parameter);
                    string parameterUnit;
                    try
                    {
                        parameterUnit = parameter.GetUnitTypeId().ToString();
                    }
                    catch (Exception)
                    {
                        parameterUnit = "?";
                    }

                    // Only instance parameter lines carry the data type; the type, category and
                    // symbol sections below show the unit alone.
                    var dataType = parameter.Definition.GetDataType().ToString();
                    detailedLog.WriteLine($"{parameterName}: {parameterValue}" +
                                          $" (unit:{parameterUnit}; type:{dataType})");
                }
            }

            if (type != null)
            {
                detailedLog.WriteLine();
                detailedLog.WriteLine("    ObjectType parameters");
                detailedLog.WriteLine("    ---------------------");
                detailedLog.WriteLine("    Name: " + type.Name);
                foreach (Parameter parameter in type.Parameters)
                {
                    if (parameter.Definition != null)
                    {
                        var parameterName = parameter.Definition.Name;
                        var parameterValue = RevitUtilities.GetParameterValue(parameter);
                        string parameterUnit;
                        try
                        {
                            parameterUnit = parameter.GetUnitTypeId().ToString();
                        }
                        catch (Exception)
                        {
                            parameterUnit = "?";
                        }

                        detailedLog.WriteLine($"    {parameterName}: {parameterValue} ({parameterUnit})");
                    }
                }
            }

            if (element.Category != null)
            {
                detailedLog.WriteLine();
                detailedLog.WriteLine("    Category parameters");
                detailedLog.WriteLine("    -------------------");
                detailedLog.WriteLine("    Id: " + element.Category.Id?.ToString());
                detailedLog.WriteLine("    Name: " + element.Category.Name);

                detailedLog.WriteLine("    Subcategories:");
                foreach (Category subCat in element.Category.SubCategories)
                {
                    detailedLog.WriteLine($"    {subCat.Name}");
                }
            }

            // Family symbol units come from GetDisplayUnitTypeForParameter rather than from the
            // parameter's own unit id, and still fall back to "?" on failure.
            if (element is FamilyInstance fInstance)
            {
                var fSymbol = fInstance.Symbol;
                if (fSymbol != null)
                {
                    detailedLog.WriteLine();
                    detailedLog.WriteLine("    FamilySymbol parameters");
                    detailedLog.WriteLine("    -----------------------");
                    detailedLog.WriteLine("    Id: " + fSymbol.Id?.ToString());
                    detailedLog.WriteLine("    Name: " + fSymbol.Name);
                    foreach (Parameter parameter in fSymbol.Parameters)
                    {
                        if (parameter.Definition != null)
                        {
                            var parameterName = parameter.Definition.Name;
                            var parameterValue = RevitUtilities.GetParameterValue(parameter);
                            string parameterUnit;
                            try
                            {
                                parameterUnit = RevitUtilities.GetDisplayUnitTypeForParameter(parameter).ToString();
                            }
                            catch (Exception)
                            {
                                parameterUnit = "?";
                            }

                            detailedLog.WriteLine($"    {parameterName}: {parameterValue} ({parameterUnit})");
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs the whole export and returns the result, whose deleted list holds the external ids
        /// from the existing file that this run did not meet again. The guid identifies the model:
        /// it names the data source and is passed by ref to the extensible storage lookup. The
        /// steps run in order: checks, file loading, data source matching, optional measurement
        /// rules, log setup, then element processing and the save inside try. The finally block
        /// closes the logs whether or not the save is reached.
        /// </summary>
        internal ExportResult Export(ref Guid guid, ExternalCommandData commandData, ProgressBarForm progressBar)
        {
            if (commandData == null)
            {
                throw new ArgumentNullException(nameof(commandData));
            }

            if (progressBar == null)
            {
                throw new ArgumentNullException(nameof(progressBar));
            }

            // With no category selected and ExportAllCategories off, nothing would be exported, so
            // the call fails before any file is touched.
            if (_config.Categories.Count == 0 && !_config.ExportAllCategories)
            {
                throw new ArgumentException("No categories selected to export");
            }

            var result = new ExportResult();

            var dataProvider = new XmlFileDataProvider(_sigmaFileName);

            var revitDocument = commandData.Application.ActiveUIDocument.Document;

            // Fills the project parameter list that SetExportMappings later iterates; it must come
            // before any element is processed.
            RevitUtilities.RetrieveProjectParameters(revitDocument);
            projectParameters = RevitUtilities.AllProjectParameters;

            ExternalDataSource dataSource = null;

            // An existing target file is merged into rather than overwritten. The template is only
            // used when the target does not exist yet.
            if (File.Exists(_sigmaFileName))
            {
                _sigmaFile = _repository.Load(dataProvider);
                // Restore data source from existing file:
                if (_sigmaFile != null)
                {
                    // The model's data source is looked up by guid first, then by project number,
                    // then by document path, and finally by path under an older provider type
                    // name. The first hit wins.
                    dataSource = _repository.FindExternalDataSourceByTypeAndProperty(
                        RevitExternalDataProviderTypeName,
                        "guid",
                        $"{{{guid}}}",
                        _sigmaFile);

                    if (dataSource == null)
                    {
                        //Revit 2013: Support for old data source type name:
                        dataSource = _repository.FindExternalDataSourceByTypeAndProperty(
                            RevitExternalDataProviderTypeName,
                            "projectnumber",
                            commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number,
                            _sigmaFile);

                        if (dataSource == null)
                        {
                            dataSource = _repository.FindExternalDataSourceByTypeAndProperty(
                                RevitExternalDataProviderTypeName,
                                "path",
                                commandData.Application.ActiveUIDocument.Document.PathName,
                                _sigmaFile);
                            if (dataSource == null)
                            {
                                //Revit 2012: Support for old data source type name:
                                dataSource = _repository.FindExternalDataSourceByTypeAndProperty(
                                    "Autodesk Revit 9.1",
                                    "path",
                                    revitDocument.PathName,
                                    _sigmaFile);
                            }
                        }

                        // A source matched by one of the fallback keys is renamed to the current
                        // guid in braces, which is the same name a newly created source gets.
                        if (dataSource != null)
                        {
                            //Raise the file guid:
                            dataSource.Name = $"{{{guid}}}";
                        }
                    }
                }
            }
            else
            {
                // The template is loaded only when it is enabled, named and present on disk;
                // otherwise the default file from the constructor is kept.
                if (_config.UseTemplateFile && !string.IsNullOrEmpty(_config.TemplateFileName) &&
                    File.Exists(_config.TemplateFileName))
                {
                    var templateDataProvider = new XmlFileDataProvider(_config.TemplateFileName);
                    _sigmaFile = _repository.Load(templateDataProvider);
                }
            }

            // True when no existing source was found. It also turns off the per-element removal
            // from the deleted list at the end of the loop, since a new source has no earlier ids.
            var dataSourceCreated = dataSource == null;
            if (dataSourceCreated)
            {
                dataSource = new ExternalDataSource();

                // Revit dataSource ID must be an unique value. The _repository.FindExternalDataSourceById() must used for verify if the ID is unique.
                var elemId = 0;
                // Tries Revit_1, Revit_2 and so on until an id is free in the file. With Revit_1
                // and Revit_2 taken, the new source becomes Revit_3.
                do
                {
                    elemId = elemId + 1;
                    dataSource.Id = $"Revit_{elemId}";
                }
                while (_repository.FindExternalDataSourceById(dataSource.Id, _sigmaFile) != null);

                dataSource.Name = $"{{{guid}}}";
                dataSource.Provider.Type = RevitExternalDataProviderTypeName;
                // Project number and path are stored so the fallback lookups above can match this
                // source in later exports.
                dataSource.Provider.SetPropertyValue("projectnumber",
                    revitDocument.ProjectInformation.Number);
                dataSource.Provider.SetPropertyValue("path", revitDocument.PathName);
                _sigmaFile.ProjectData.ExternalDataSources.Add(dataSource);
            }
            else
            {
                // For a reused source, every external id of this source under the root is first
                // recorded as deleted. Each element processed later removes its own ids and those
                // of its parent levels, so what remains at the end belongs to components the model
                // no longer produces.
                FillListOfExternalIds(result.ExternalIdListOfDeletedComponents, dataSource.Id, _sigmaFile.RootComponent);
            }

            // The prompt is only shown when a rules file is configured. Any answer other than Yes
            // turns the rules off for this run.
            if (!string.IsNullOrEmpty(_config.MeasurementRulesFileName))
            {
                var message = "You have measurement rules configured. Apply them?";
                const string caption = "Measurement Rules";

                // The Revit main window handle is turned into its WPF root visual, which serves as
                // the owner of the dialog.
                var messageBoxResult = MessageBox.Show(
                    (HwndSource.FromHwnd(commandData.Application.MainWindowHandle)
                         .RootVisual as
                        Window),
                    message, caption, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);


                switch (messageBoxResult)
                {
                    case MessageBoxResult.Yes:
                        _config.UseMeasurementRules = true;
                        // The rules of the file that the model names, for the element factory.
                        MeasurementRules.MeasurementRulesData.RefreshMeasurementRules(_config);
                        break;
                    case MessageBoxResult.No:
                    default:
                        _config.UseMeasurementRules = false;
                        break;
                }
            }

            _config.SetIsPresentFlag(true);

            // The target folder is created first because the log files are written beside the
            // target file.
            var file = new FileInfo(_sigmaFileName);
            Directory.CreateDirectory(file.DirectoryName);
            StreamWriter logExported = null;
            StreamWriter logNonExported = null;
            StreamWriter logExportedDetailed = null;
            StreamWriter logNonExportedDetailed = null;
            if (_config.LogExportedObjects)
            {
                // Log names reuse the target file name without its extension. "D:\Out\Tower.xml"
                // gives "D:\Out\Tower.ExportedObjects.txt" and "Tower.ExportedObjectsDetailed.txt"
                // in the same folder.
                logExported = new StreamWriter(
                    $"{file.DirectoryName}\\{file.Name.Substring(0, file.Name.Length - file.Extension.Length)}.ExportedObjects.txt");
                logExported.WriteLine("Name\tCategory\tType\tId");
                logExportedDetailed = new StreamWriter(
                    $"{file.DirectoryName}\\{file.Name.Substring(0, file.Name.Length - file.Extension.Length)}.ExportedObjectsDetailed.txt");
            }

            if (_config.LogNonExportedObjects)
            {
                logNonExported = new StreamWriter(
                    $"{file.DirectoryName}\\{file.Name.Substring(0, file.Name.Length - file.Extension.Length)}.NonExportedObjects.txt");
                logNonExported.WriteLine("Name\tCategory\tType\tId");
                logNonExportedDetailed = new StreamWriter(
                    $"{file.DirectoryName}\\{file.Name.Substring(0, file.Name.Length - file.Extension.Length)}.NonExportedObjectsDetailed.txt");
            }

            // Collects the elements to export from the model, using the configuration and the
            // model's extensible storage read with the guid.
            var revitElements =
                new ExportConfigurationData(revitDocument,
                    SigmaRevitToolsApplication.ExtensibleStorage(ref guid, revitDocument))
                    .PopulateCategoriesFromModel(_config, true);

            var progressBarLabelFormat = "Exporting elements to Sigma...";

            // Library files decompose types. This flag goes to the element factory and, in the
            // loop, turns off quantity merging, element external ids, material children and room
            // adjacency.
            var decomposeType = false;

            if (_sigmaFile.FileType == SigmaFileFileType.Library)
            {
                progressBarLabelFormat = "Exporting element types to Project Library...";
                decomposeType = true;
            }

            // The root component takes the document title without ".rvt", so "Tower.rvt" becomes
            // "Tower".
            if (revitDocument.Title != null) _sigmaFile.RootComponent.Name.Value = revitDocument.Title.Replace(".rvt", "");

            //Define operation default mapping
            if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
            {
                // When an operation parameter is configured, the Operation column of the contents
                // sheet is switched on, creating any settings objects that are missing along the
                // way.
                if (_sigmaFile.ProjectSettings == null) _sigmaFile.ProjectSettings = new ProjectSettings();

                if (_sigmaFile.ProjectSettings.ContentsSheet == null)
                    _sigmaFile.ProjectSettings.ContentsSheet = new ContentsSheet();

                if (_sigmaFile.ProjectSettings.ContentsSheet.Columns == null)
                    _sigmaFile.ProjectSettings.ContentsSheet.Columns = new ColumnState();

                _sigmaFile.ProjectSettings.ContentsSheet.Columns.Operation = Check.Yes;
                _sigmaFile.ProjectSettings.ContentsSheet.Columns.OperationSpecified = true;
            }

            //If no ObjectType Itemized then delete all values at this dataSource
            if (!_config.AllObjectTypesItemized)
            {
                // This runs before the loop because grouped components add each element's quantity
                // onto whatever the component already holds.
                _repository.ClearValuesForDataSource(dataSource.Id, _sigmaFile.RootComponent);
            }

            // The try covers element processing and the save. The finally block closes every log
            // that was opened, even when an element throws.
            try
            {
                var currentProcessedNumber = 0;
                var revitElementsCount = revitElements.Count();

                progressBar.Maximum = revitElementsCount;
                progressBar.Value = currentProcessedNumber;
                progressBar.Text = string.Format(progressBarLabelFormat);

                foreach (var element in revitElements)
                {
                    // Progress is refreshed every 17 elements (at 0, 17, 34 and so on) rather than
                    // on every element.
                    if (currentProcessedNumber % 17 == 0)
                    {
                        progressBar.Value = currentProcessedNumber;
                        progressBar.Text = $"Exporting {currentProcessedNumber} out of {revitElementsCount} elements";
                    }

                    //Verify Null Element
                    if (element == null)
                    {
                        // Null entries still count toward progress, so the counter keeps pace with
                        // the collected total.
                        currentProcessedNumber++;
                        continue;
                    }

                    // The factory returns null for elements the configuration does not export;
                    // those go only to the non-exported logs.
                    var elementToImport = ElementFactory.GetImportElement(element, _config, decomposeType, revitDocument);
                    if (elementToImport == null)
                    {
                        WriteRevitElement(element, logNonExported, logNonExportedDetailed);
                    }
                    else
                    {
                        WriteRevitElement(element, logExported, logExportedDetailed);

                        // The element's integer id, as text, is its external id in the data
                        // source.
                        string externalId = element.Id.IntegerValue.ToString();
                        var findComponentResult = _repository.FindComponentByExternalId(dataSource, externalId, _sigmaFile);
                        var componentNotFound = findComponentResult.Component == null;
                        ComponentElement component = null;
                        // Itemized elements reuse the component already linked to them. Grouped
                        // elements always start from a fresh component that may be merged into an
                        // existing one later.
                        if (elementToImport.Itemize)
                        {
                            if (componentNotFound)
                            {
                                component = _repository.CreateComponent();
                                component.SetQuantity(0);
                            }
                            else
                            {
                                component = findComponentResult.Component;
                            }
                        }
                        else
                        {
                            component = _repository.CreateComponent();
                            component.SetQuantity(0);
                        }

                        // A name already present on a reused component survives the populate step,
                        // so a reused component keeps the name it had in the file. Fresh
                        // components have no name and take the populated one.
                        var oldName = component.Name.Value ?? "";
                        elementToImport.PopulateSigmaComponent(component, revitDocument, _config, decomposeType);
                        if (oldName.Length > 0)
                        {
                            component.Name.Value = oldName;
                        }

                        if (component.Unit != null && _config.UnitTranslations.ContainsKey(component.Unit))
                        {
                            component.Unit = _config.UnitTranslations[component.Unit];
                        }

                        // Skip empty quantities and inactive design options
                        if ((component.GetRegulatedQuantity() == 0 && !component.HasFormula) ||
                            (element.DesignOption != null && !element.DesignOption.IsPrimary))
                        {
                            continue;
                        }

                        //Translate unit type
                        if (component.Unit != null && _config.UnitTranslations.ContainsKey(component.Unit))
                        {
                            component.Unit = _config.UnitTranslations[component.Unit];
                        }

                        // The cost reference number is read from the element's configured
                        // parameter. When that yields nothing, the object type's configured
                        // parameter is tried next.
                        if (_config.ElementCostReferenceParameter.ParameterType !=
                            GroupByParameterType.Undefined)
                        {
                            component.Number.Value =
                                RevitUtilities.GetParameterValueFromElementOrType(element,
                                    _config.ElementCostReferenceParameter);
                        }

                        //Verify if number is empty then search into associated object type
                        if (string.IsNullOrEmpty(component.Number.Value) &&
                            _config.ObjectTypeCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
                        {
                            component.Number.Value =
                                RevitUtilities.GetParameterValueFromElementOrType(element,
                                    _config.ObjectTypeCostReferenceParameter);
                        }

                        if (_config.CategoryParameter.ParameterType != GroupByParameterType.Undefined)
                        {
                            component.Category = RevitUtilities.GetParameterValueFromElementOrType(element,
                                _config.CategoryParameter);
                        }

                        if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
                        {
                            component.Operation = RevitUtilities.GetParameterValueFromElementOrType(element,
                                _config.OperationParameter);
                        }

                        // A component without a name takes the category in brackets, for example
                        // "(Walls)".
                        if (string.IsNullOrEmpty(component.Name.Value) && element.Category != null)
                            component.Name.Value = $"({element.Category.Name})";

                        // CBS
                        var parent = FindOrCreateParentComponent(revitDocument, element, dataSource,
                            component.Number.Value, decomposeType, result);

                        var originalQuantity = 0.0;
                        // A grouped element that was linked to a component with a different unit
                        // (compared ignoring case) is unlinked from it and its parent is cleared.
                        // It then goes through the name-based grouping below instead of being
                        // merged into a component of another unit.
                        if (!elementToImport.Itemize && findComponentResult.ParentComponent != null &&
                            string.Compare(component.Unit, findComponentResult.Component.Unit, true) != 0)
                        {
                            findComponentResult.Component.ExternalData.Remove(new ExternalDataElementItem(dataSource.Id,
                                externalId));
                            findComponentResult.ParentComponent = null;
                        }

                        // This branch covers itemized elements and grouped elements still linked
                        // to a component of the same unit.
                        if (elementToImport.Itemize || findComponentResult.ParentComponent != null)
                        {
                            // Only new components are attached; a found one is already in the
                            // tree.
                            if (componentNotFound)
                            {
                                _repository.AddComponentToParent(component, parent);
                            }

                            // Itemized elements always refresh their custom fields. A grouped
                            // element that was already linked merges into its old component
                            // instead.
                            if (elementToImport.Itemize || componentNotFound)
                            {
                                SetComponentCustomFields(element, component);

                                // Library exports attach no element ids, and a found component
                                // already carries this id.
                                if (componentNotFound && !decomposeType)
                                {
                                    component.ExternalData.Add(new ExternalDataElementItem(
                                        dataSource.Id, externalId));
                                }
                            }
                            else
                            {
                                // Merging adds the new unregulated quantity to the old one, so 10
                                // plus 2.5 gives 12.5. The old regulated quantity is kept in
                                // originalQuantity for the material averaging below.
                                var existingComponent = findComponentResult.Component;

                                if (!decomposeType)
                                {
                                    originalQuantity =
                                        existingComponent.GetRegulatedQuantity();

                                    existingComponent.SetQuantity(
                                        existingComponent.QuantityUnregulated +
                                        component.QuantityUnregulated);
                                }

                                UpdateCustomFields(element, existingComponent);

                                // Later steps (fields, price, materials) now act on the merged
                                // component, and the fresh one stays detached.
                                component = existingComponent;
                            }
                        }
                        else
                        {
                            // Apply to ObjectType grouping
                            if (elementToImport.ObjectType.AvailableGroupingParameters.Any())
                            {
                                // Grouping parameters extend the name, so elements of one type
                                // with different grouped values get different names and therefore
                                // different components.
                                component.Name.Value += BuildGroupingIntervalMatch(revitDocument, element, component,
                                    elementToImport.ObjectType);
                            }
                            // A component with the same name and unit under the same parent is
                            // reused; this lookup is what groups elements together.
                            var foundComponent = _repository.FindComponentByName(parent, component.Name.Value,
                                component.Unit);

                            if (foundComponent == null)
                            {
                                _repository.AddComponentToParent(component, parent);
                                SetComponentCustomFields(element, component);
                            }
                            else
                            {
                                var existingComponent = foundComponent;

                                if (!decomposeType)
                                {
                                    originalQuantity =
                                        existingComponent.GetRegulatedQuantity();

                                    existingComponent.SetQuantity(existingComponent.QuantityUnregulated +
                                                                  component.QuantityUnregulated);
                                }

                                UpdateCustomFields(element, existingComponent);

                                component = existingComponent;
                            }

                            if (!decomposeType)
                            {
                                // Grouped components collect the external id of every element
                                // merged into them.
                                component.ExternalData.Add(new ExternalDataElementItem(
                                    dataSource.Id, externalId));
                            }
                        }

                        if (!string.IsNullOrEmpty(elementToImport.ObjectType.MeasurementRuleCustomFieldValue))
                        {
                            _repository.SetOrCreateCustomField(_sigmaFile, component,
                                "Revit_Measurement_Rule",
                                "Measurement Rule",
                                elementToImport.ObjectType.MeasurementRuleCustomFieldValue);
                        }

                        // The unit price comes from a parameter named "Cost" on the element or its
                        // type. Text that does not parse as a number gives 0.
                        if (_config.UpdateCostPrice)
                        {
                            double unitPrice;
                            if (!double.TryParse(
                                RevitUtilities.GetParameterValueFromElementOrType(element,
                                    new GroupByParameter(GroupByParameterType.NamedParameter, "Cost")), out unitPrice))
                            {
                                unitPrice = 0;
                            }

                            component.UnitPrice = unitPrice;
                        }

                        if (!decomposeType)
                        {
                            //Create Revit Material Collection
                            new RevitMaterialCollection();

                            // Process element materials
                            var materialIds = element.GetMaterialIds(false);
                            // Materials are exported as children of the component, one per
                            // material name, each holding a quantity per unit of the parent.
                            foreach (var materialId in materialIds)
                            {
                                var revitMaterial =
                                    element.Document.GetElement(materialId) as
                                    Material;

                                if (revitMaterial == null) continue;

                                // The object type's material settings are looked up by the
                                // material's integer id. Materials without settings, not flagged
                                // for export, or without a quantity field are skipped.
                                var material =
                                    elementToImport.ObjectType.Materials[revitMaterial.Id.IntegerValue];

                                if (material == null || !material.Export ||
                                    material.ExportQuantityField == ExportMaterialQuantityFields.Undefined) continue;

                                var materialName = $"Material: {revitMaterial.Name}";
                                ComponentElement materialComponent = null;
                                // A child already named "Material: <name>" is reused, so repeated
                                // exports and merged elements update one child per material.
                                if (component.Components != null)
                                {
                                    foreach (var childComponent in component.Components)
                                    {
                                        if (childComponent.Name.Value != materialName) continue;
                                        materialComponent = childComponent;

                                        break;
                                    }
                                }

                                if (materialComponent == null) // A new material component
                                {
                                    materialComponent = _repository.CreateComponent(component);
                                    materialComponent.SetQuantity(0);
                                    materialComponent.Name.Value = materialName;
                                }

                                // else -> merge with existing component

                                double materialQuantity = 0;

                                // Reads the area or volume for the material. The display unit
                                // comes from the project units for Default, or from the chosen
                                // export unit otherwise. The unit name is then translated, and the
                                // quantity is converted from Revit internal units to that unit.
                                switch (material.ExportQuantityField)
                                {
                                    case ExportMaterialQuantityFields.Area:
                                        ForgeTypeId displayUnitTypeArea;

                                        if (material.ExportUnit == ExportUnits.Default)
                                        {
                                            var formatOptionsArea =
                                                revitDocument.GetUnits().GetFormatOptions(SpecTypeId.Area);
                                            displayUnitTypeArea = formatOptionsArea.GetUnitTypeId();
                                        }
                                        else
                                        {
                                            displayUnitTypeArea = RevitUtilities.GetRevitDisplayUnitType(material.ExportUnit);
                                        }

                                        materialComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(displayUnitTypeArea);

                                        if (materialComponent.Unit != null &&
                                            _config.UnitTranslations.ContainsKey(materialComponent.Unit))
                                        {
                                            materialComponent.Unit =
                                                _config.UnitTranslations[materialComponent.Unit];
                                        }

                                        materialQuantity = element.GetMaterialArea(materialId, false);
                                        materialQuantity =
                                            Calculator.ConvertRevitQuantityToRealQuantity(materialQuantity, displayUnitTypeArea);
                                        break;

                                    case ExportMaterialQuantityFields.Volume:

                                        ForgeTypeId displayUnitTypeVolume;

                                        if (material.ExportUnit == ExportUnits.Default) // Get project unit setting
                                        {
                                            var formatOptionsVolume =
                                                revitDocument.GetUnits().GetFormatOptions(SpecTypeId.Volume);
                                            displayUnitTypeVolume = formatOptionsVolume.GetUnitTypeId();
                                        }
                                        else // Get setting unit setting
                                        {
                                            displayUnitTypeVolume = RevitUtilities.GetRevitDisplayUnitType(material.ExportUnit);
                                        }

                                        materialComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(displayUnitTypeVolume);

                                        if (materialComponent.Unit != null &&
                                            _config.UnitTranslations.ContainsKey(materialComponent.Unit))
                                        {
                                            materialComponent.Unit =
                                                _config.UnitTranslations[materialComponent.Unit];
                                        }

                                        materialQuantity = element.GetMaterialVolume(materialId);
                                        materialQuantity =
                                            Calculator.ConvertRevitQuantityToRealQuantity(materialQuantity, displayUnitTypeVolume);
                                        break;

                                    default:
                                        throw new ApplicationException("Unknown export materials enum value");
                                }

                                // Material quantities are stored per unit of the parent. In
                                // itemized mode, 6 m² of paint on a component of quantity 3 gives
                                // 2. In grouped mode, the old total (originalQuantity times the
                                // old per-unit value) plus the new amount is divided by the merged
                                // quantity: (10 × 2 + 5) / 12.5 = 2.
                                if (elementToImport.Itemize) // Itemize mode
                                {
                                    materialComponent.SetQuantity(materialQuantity / component.GetRegulatedQuantity());
                                }
                                else // Grouped mode
                                {
                                    materialComponent.SetQuantity(((originalQuantity *
                                                                    materialComponent.GetRegulatedQuantity()) +
                                                                   materialQuantity) /
                                                                  component.GetRegulatedQuantity());
                                }

                                //Add material keynote into the number field
                                materialComponent.Number.Value =
                                    RevitUtilities.GetParameterValue(revitMaterial.Parameters, "Keynote");
                            }

                            // Process exported adjacent elements
                            foreach (var exportAdjacentElement in elementToImport.ObjectType.AdjacentElements.Values)
                            {
                                // Adjacent element settings on the object type add wall and floor
                                // finish components for rooms; other elements fall through both
                                // cases.
                                if (!exportAdjacentElement.Export) continue;

                                var adjacentElementId = exportAdjacentElement.Id;

                                switch (adjacentElementId)
                                {
                                    case AdjacentElements.Walls:
                                        var room = element as Room;

                                        if (room == null) break;

                                        // Boundary segments use the room boundary location from
                                        // the project's area and volume settings.
                                        var areaVolumeSettings = AreaVolumeSettings.GetAreaVolumeSettings(element.Document);
                                        var roomBoundaryOptions = new SpatialElementBoundaryOptions
                                        {
                                            SpatialElementBoundaryLocation = areaVolumeSettings
                                                .GetSpatialElementBoundaryLocation(SpatialElementType.Room)
                                        };

                                        // Add calculation for wall volume:

                                        var boundedSegments = room.GetBoundarySegments(roomBoundaryOptions);
                                        if (boundedSegments == null || boundedSegments.Count <= 0) break;

                                        foreach (var segmentList in boundedSegments)
                                            if (segmentList != null && segmentList.Count > 0)
                                                foreach (var boundedSegment in segmentList)
                                                {
                                                    var wall = element.Document.GetElement(boundedSegment.ElementId);

                                                    if (!(wall is Wall)) continue;

                                                    //Special wall external id
                                                    var externalIdWall =
                                                        $"{externalId}_{boundedSegment.ElementId.IntegerValue}";

                                                    // Search for a wall finish code value: It has priority
                                                    var wallFinishCode = "";

                                                    wallFinishCode = RevitUtilities.GetParameterValue(
                                                        room, "Wall Finish Code");

                                                    // Get user value if it's empty
                                                    if (string.IsNullOrEmpty(wallFinishCode))
                                                        wallFinishCode = exportAdjacentElement.Code;

                                                    ComponentElement wallComponent = null;
                                                    var wallFindComponentResult = _repository.FindComponentByExternalId(
                                                        dataSource, externalIdWall, _sigmaFile);

                                                    // An existing wall component is found by that id.
                                                    // Otherwise one is created under the parent found
                                                    // from the room and the finish code.
                                                    if (wallFindComponentResult.Component != null)
                                                    {
                                                        wallComponent = wallFindComponentResult.Component;
                                                    }
                                                    else
                                                    {
                                                        var wallParent = FindOrCreateParentComponent(revitDocument,
                                                            room,
                                                            dataSource, wallFinishCode, false, result);

                                                        wallComponent = _repository.CreateComponent(wallParent);
                                                        wallComponent.SetQuantity(0);

                                                        if (!decomposeType)
                                                            wallComponent.ExternalData.Add(
                                                                    new ExternalDataElementItem(dataSource.Id, externalIdWall));
                                                    }

                                                    // The first time a wall id is met in this run, it is
                                                    // still in the deleted list. It is taken out,
                                                    // together with the wall's breakdown ids, and the
                                                    // quantity is reset so the length from the previous
                                                    // export is dropped. Later segments of the same wall
                                                    // in this run then add to it.
                                                    if (result.ExternalIdListOfDeletedComponents.ContainsKey(
                                                        externalIdWall))
                                                    {
                                                        RemoveExternalIdsForElement(result, revitDocument, wall,
                                                            externalIdWall);
                                                        wallComponent.SetQuantity(0);
                                                    }

                                                    wallComponent.Number.Value = wallFinishCode;
                                                    wallComponent.Category =
                                                        RevitUtilities.GetParameterValueFromElementOrType(wall,
                                                            _config.CategoryParameter);
                                                    wallComponent.Operation =
                                                        RevitUtilities.GetParameterValueFromElementOrType(wall,
                                                            _config.OperationParameter);
                                                    wallComponent.Name.Value =
                                                        RevitUtilities.GetElementName(wall,
                                                            _config.TextFieldParameter);
                                                    wallComponent.Unit =
                                                        RevitUtilities.GetFriendlyDisplayUnitTypeName(
                                                            UnitTypeId.Meters);
                                                    // Each segment's length is converted to meters and
                                                    // added, so several segments of one wall sum into
                                                    // one quantity.
                                                    wallComponent.SetQuantity(wallComponent.Amount +
                                                                      Calculator.ConvertRevitQuantityToRealQuantity(
                                                                          boundedSegment.GetCurve().Length, UnitTypeId.Meters));

                                                    //Set Or Create Custom Field Room for Wall Component
                                                    SetOrCreateCustomField(_repository, _sigmaFile, wallComponent,
                                                        "Revit_Room", "Room", room);

                                                    // Set level
                                                    SetOrCreateCustomField(_repository, _sigmaFile, wallComponent,
                                                        "Revit_Level", "Level", room.Level);

                                                    var roomHeightParameter =
                                                        room.get_Parameter(BuiltInParameter.ROOM_HEIGHT);
                                                    // ROOM_HEIGHT is read from the room. When the room
                                                    // has no such parameter, no height field is written.
                                                    if (roomHeightParameter != null)
                                                    {
                                                        _repository.SetOrCreateCustomField(_sigmaFile, wallComponent,
                                                            "Revit_RoomHeight",
                                                            "Room Height",
                                                            Calculator.ConvertRevitQuantityToRealQuantity(roomHeightParameter.AsDouble(),
                                                                UnitTypeId.Meters)
                                                                .ToString());
                                                    }
                                                }

                                        break;

                                    case AdjacentElements.Floor:
                                        var floorRoom = element as Room;
                                        if (floorRoom == null) break;

                                        // There is one floor component per room: room 1200 gives
                                        // "Floor_1200".
                                        var externalIdFloor = $"Floor_{externalId}";

                                        // Search for a floor finish code value: It has priority
                                        var floorFinishCode = "";

                                        floorFinishCode = RevitUtilities.GetParameterValue(
                                            floorRoom, "Floor Finish Code");

                                        // Get user value if it's empty
                                        if (string.IsNullOrEmpty(floorFinishCode))
                                            floorFinishCode = exportAdjacentElement.Code;

                                        ComponentElement floorComponent = null;
                                        var floorFindComponentResult = _repository.FindComponentByExternalId(
                                            dataSource, externalIdFloor, _sigmaFile);

                                        if (floorFindComponentResult.Component != null)
                                        {
                                            floorComponent = floorFindComponentResult.Component;
                                        }
                                        else
                                        {
                                            var floorParent = FindOrCreateParentComponent(revitDocument, floorRoom,
                                                dataSource, floorFinishCode, false, result);

                                            floorComponent = _repository.CreateComponent(floorParent);
                                            floorComponent.SetQuantity(0);

                                            if (!decomposeType)
                                                floorComponent.ExternalData.Add(
                                                    new ExternalDataElementItem(
                                                        dataSource.Id, externalIdFloor));
                                        }

                                        // As with walls, the id leaves the deleted list the first
                                        // time it is met. The quantity is then set to the room
                                        // area rather than added to.
                                        if (result.ExternalIdListOfDeletedComponents.ContainsKey(externalIdFloor))
                                        {
                                            RemoveExternalIdsForElement(result, revitDocument, floorRoom,
                                                externalIdFloor);
                                            floorComponent.SetQuantity(0);
                                        }

                                        floorComponent.Number.Value = floorFinishCode;
                                        floorComponent.Category =
                                            RevitUtilities.GetParameterValueFromElementOrType(floorRoom,
                                                _config.CategoryParameter);
                                        floorComponent.Operation =
                                            RevitUtilities.GetParameterValueFromElementOrType(floorRoom,
                                                _config.OperationParameter);
                                        floorComponent.Name.Value =
                                            $"{RevitUtilities.GetElementName(floorRoom, _config.TextFieldParameter)} (Floor)";
                                        floorComponent.Unit =
                                            RevitUtilities.GetFriendlyDisplayUnitTypeName(
                                                UnitTypeId.SquareMeters);
                                        // The room area in square meters replaces any previous
                                        // quantity.
                                        floorComponent.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(
                                            floorRoom.Area, UnitTypeId.SquareMeters));

                                        //Set Or Create Custom Field Room for Floor Component
                                        SetOrCreateCustomField(_repository, _sigmaFile, floorComponent,
                                            "Revit_Room", "Room", floorRoom);

                                        // Set level
                                        SetOrCreateCustomField(_repository, _sigmaFile, floorComponent,
                                            "Revit_Level", "Level", floorRoom.Level);

                                        var floorRoomHeightParameter =
                                            floorRoom.get_Parameter(BuiltInParameter.ROOM_HEIGHT);
                                        if (floorRoomHeightParameter != null)
                                                _repository.SetOrCreateCustomField(_sigmaFile, floorComponent,
                                                    "Revit_RoomHeight",
                                                    "Room Height",
                                                    Calculator.ConvertRevitQuantityToRealQuantity(
                                                            floorRoomHeightParameter.AsDouble(),
                                                            UnitTypeId.Meters)
                                                        .ToString());
                                        break;
                                }
                            }
                        }

                        // Only updates of an existing data source track deletions. Removing the
                        // element's id and its breakdown ids here keeps those components from
                        // being reported as deleted.
                        if (!decomposeType && !dataSourceCreated)
                        {
                            RemoveExternalIdsForElement(result, revitDocument, element, externalId);
                        }
                    }

                    currentProcessedNumber++;
                }

                // Flags the saved file for recalculation, together with its Specified flag so the
                // value is written.
                _sigmaFile.Recalculate = true;
                _sigmaFile.RecalculateSpecified = true;

                // Grouping text is cut from "; Type Name=" onward, so "Basic Wall; Type
                // Name=Generic 200; " becomes "Basic Wall". Groupings listed before Type Name stay
                // in the name, and names without Type Name are kept whole.
                if (_config.HideGroupingText)
                {
                    var allComponents = _repository.GetAllComponentsAsList(_sigmaFile);
                    foreach (var currentComponent in allComponents)
                    {
                        if (currentComponent.Name.Value.Contains("; Type Name="))
                        {
                            var substringPosition = currentComponent.Name.Value.IndexOf("; Type Name=");
                            currentComponent.Name.Value = currentComponent.Name.Value.Substring(0, substringPosition);
                        }
                    }
                }

                _repository.SortBy = _config.SortBy;

                _repository.Save(dataProvider, _sigmaFile);
            }
            finally
            {
                if (logExported != null)
                {
                    logExported.Close();
                    logExported.Dispose();
                }

                if (logExportedDetailed != null)
                {
                    logExportedDetailed.Close();
                    logExportedDetailed.Dispose();
                }

                if (logNonExported != null)
                {
                    logNonExported.Close();
                    logNonExported.Dispose();
                }

                if (logNonExportedDetailed != null)
                {
                    logNonExportedDetailed.Close();
                    logNonExportedDetailed.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Removes from the deleted list the element's own id and the id of each cost breakdown
        /// level it maps to. It uses the same level ids that FindOrCreateParentComponent gives
        /// those levels, so parents still in use survive. Number-based levels give id 0, and
        /// Undefined gives no info.
        /// </summary>
        private void RemoveExternalIdsForElement(ExportResult result, Document document, Element element,
            string externalId)
        {
            foreach (var n in _config.CostBreakdownStructure)
            {
                var unitInfo = GetElementInfoFromRevitParameter(document, element, n, true);

                if (unitInfo == null) continue;
                if (result.ExternalIdListOfDeletedComponents.ContainsKey(unitInfo.Id.ToString()))
                {
                    result.ExternalIdListOfDeletedComponents.Remove(unitInfo.Id.ToString());
                }
            }

            if (!result.ExternalIdListOfDeletedComponents.ContainsKey(externalId)) return;
            result.ExternalIdListOfDeletedComponents.Remove(externalId);
        }

        /// <summary>
        /// Set or Create Custom Field using a Revit Element (example: Room, Level)
        /// </summary>
        /// <param name="repository">Repository Model Class</param>
        /// <param name="file">Sigma File</param>
        /// <param name="component">Component Element</param>
        /// <param name="customFieldId">CustomField ID</param>
        /// <param name="customFieldName">CustomField Name</param>
        /// <param name="element">Revit Element (Level, Room)</param>
        public void SetOrCreateCustomField(SigmaFileRepository repository, SigmaFile file, ComponentElement component, string customFieldId, string customFieldName, Element element)
        {
            // A null element, such as a missing room or level, leaves the field untouched.
            if (element == null) return;
            //Set or create custom field
            repository.SetOrCreateCustomField(file, component, customFieldId, customFieldName, element.Name);
        }
        #region Data Import Utilities

        private enum CustomParameterType
        {
            Text,
            Number
        }

        private class GroupElementInfo
        {
            public int Id { get; set; }
            public string Value { get; set; }
            public CustomParameterType CustomParameterType { get; set; }

            public GroupElementInfo(int id, string value, CustomParameterType customParameterType)
            {
                Id = id;
                Value = value;
                CustomParameterType = customParameterType;
            }
        }

        private enum IntervalDesign
        {
            SmallerThan,
            LargerThan,
            SmallerOrEqualTo,
            LargerOrEqualTo
        }

        /// <summary>
        /// Instance parameters are searched first; the type or family symbol is searched only when
        /// the instance has no parameter of that name.
        /// </summary>
        private Parameter GetParameter(Element element, ParameterSet elementParamenters, string mapping)
        {
            // Search for an element
            var parameter = RevitUtilities.GetParameterByName(elementParamenters, mapping);

            if (parameter == null)
            {
                // Search for a type if element parameter isn't found. Instance parameters have priority:
                parameter = RevitUtilities.GetParameterFromObjectTypeOrFamilySymbol(element, mapping);
            }

            return parameter;
        }

        /// <summary>
        /// Writes the custom fields for a new or itemized component. Each mapping is tested against
        /// several independent cases: a real parameter of that name, a quoted literal, and the
        /// special tokens ID, Level, ObjectType, the phases, Category, Direction and the family
        /// instance tokens. One mapping can therefore set more than one field.
        /// </summary>
        private void SetComponentCustomFields(Element element, ComponentElement component)
        {
            SetExportMappings(element);

            var elementParameters = element.Parameters;
            var familyHasBeenSet = false;
            foreach (var mapping in exportMappings)
            {

                var parameter = GetParameter(element, elementParameters, mapping.Value);

                if (parameter != null)
                {
                    // Field ids come from the parameter name with spaces replaced, so "Fire
                    // Rating" gives "Revit_Fire_Rating".
                    var fieldId = $"Revit_{parameter.Definition.Name.Replace(" ", "_")}";

                    var exportLabelUnitSymbol = "";
                    // Number parameters get their translated unit appended to the display name, so
                    // key "Width" and unit "mm" give "Width(mm)".
                    if (parameter.StorageType == StorageType.Double)
                    {
                        exportLabelUnitSymbol = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(parameter));

                        if (_config.UnitTranslations.ContainsKey(exportLabelUnitSymbol))
                        {
                            exportLabelUnitSymbol = _config.UnitTranslations[exportLabelUnitSymbol];
                        }

                        exportLabelUnitSymbol = $"({exportLabelUnitSymbol})";
                    }

                    var fieldName = mapping.Key + (exportLabelUnitSymbol != string.Empty ? exportLabelUnitSymbol : "");

                    var value = GetParameterValue(element, parameter);

                    var customFieldDefinition = _repository.GetCustomFieldDefinition(_sigmaFile, fieldId);
                    // A new definition is only created for a non-empty value, but an existing
                    // definition is always updated, even with an empty value.
                    if (customFieldDefinition != null || !string.IsNullOrEmpty(value))
                    {
                        // Records that a real Family parameter was written, so the Family token
                        // later does not overwrite it with the instance name.
                        if (string.Compare(fieldId, "Revit_Family", StringComparison.InvariantCultureIgnoreCase) ==
                            0)
                        {
                            familyHasBeenSet = true;
                        }

                        if (customFieldDefinition == null)
                        {
                            customFieldDefinition = _repository.CreateCustomFieldDefinition(_sigmaFile, fieldId);
                        }

                        customFieldDefinition.DisplayName = fieldName;

                        _repository.SetCustomFieldValue(component, fieldId, value);
                    }
                }

                // A quoted mapping value is a literal. Mapping key "Finish" to the value
                // "\"Paint\"" stores Paint under Revit_Finish.
                if (mapping.Value.StartsWith("\"") && mapping.Value.EndsWith("\""))
                {
                    var value = mapping.Value.Trim().Substring(1, mapping.Value.Trim().Length - 2);

                    _repository.SetOrCreateCustomField(_sigmaFile, component,
                        $"Revit_{mapping.Key.Replace(" ", "_")}", mapping.Key, value);
                }

                // ID is matched ignoring case, and the element's integer id is stored under
                // Revit_ElementID.
                if (mapping.Value.ToUpper().Equals("ID"))
                {
                    _repository.SetOrCreateCustomField(_sigmaFile, component,
                        "Revit_ElementID", mapping.Key, element.Id.IntegerValue.ToString());
                }

                if (mapping.Value.Equals("Level"))
                {
                    SetOrCreateCustomField(_repository, _sigmaFile, component,
                        "Revit_Level", mapping.Key, element.Document.GetElement(element.LevelId));
                }

                if (mapping.Value.Equals("ObjectType"))
                {
                    var type = element.Document.GetElement(element.GetTypeId()) as ElementType;
                    SetOrCreateCustomField(_repository, _sigmaFile, component,
                        "Revit_ObjectType", mapping.Key, type);
                }

                if (mapping.Value.Equals("PhaseCreated"))
                {
                    SetOrCreateCustomField(_repository, _sigmaFile, component,
                        "Revit_PhaseCreated", mapping.Key, element.Document.GetElement(element.CreatedPhaseId));
                }

                if (mapping.Value.Equals("PhaseDemolished"))
                {
                    SetOrCreateCustomField(_repository, _sigmaFile, component,
                        "Revit_PhaseDemolished", mapping.Key, element.Document.GetElement(element.DemolishedPhaseId));
                }

                if (element.Category != null && mapping.Value.Equals("Category"))
                {
                    _repository.SetOrCreateCustomField(_sigmaFile, component,
                        "Revit_Category", mapping.Key, element.Category.Name);
                }

                if (mapping.Value.Equals("Direction"))
                {
                    var elementDirection = RevitUtilities.GetDirectionForElement(element.Document, element);
                    if (elementDirection != RevitUtilities.ElementDirection.Unknown)
                        _repository.SetOrCreateCustomField(_sigmaFile, component,
                            "Revit_Direction", mapping.Key, elementDirection.ToString());
                }

                //set custom fields for Family Instances parameters 
                if (familyInstanceParameters.Contains(mapping.Value))
                {
                    // Family tokens only apply to family instances; for other elements the rest of
                    // this iteration is skipped.
                    var familyInstance = element as FamilyInstance;

                    if (familyInstance == null) continue;

                    if (mapping.Value.Equals("Family") && !familyHasBeenSet)
                        _repository.SetOrCreateCustomField(_sigmaFile, component,
                            "Revit_Family", mapping.Key, familyInstance.Name);

                    if (mapping.Value.Equals("Room"))
                    {
                        // Room lookups can throw, so a failure leaves the field unset rather than
                        // stopping the export.
                        try
                        {
                            if (familyInstance.Room != null)
                                _repository.SetOrCreateCustomField(_sigmaFile, component,
                                    "Revit_Room", mapping.Key, familyInstance.Room.Name);

                            var room = element as Room;

                            if (room != null)
                                _repository.SetOrCreateCustomField(_sigmaFile, component,
                                    "Revit_Room", "Revit_Room", room.Name);
                        }
                        catch
                        {
                        }
                    }

                    if (mapping.Value.Equals("FromRoom"))
                    {
                        try
                        {
                            if (familyInstance.FromRoom != null)
                                _repository.SetOrCreateCustomField(_sigmaFile, component,
                                    "Revit_FromRoom", mapping.Key, familyInstance.FromRoom.Name);
                        }
                        catch
                        {
                        }
                    }

                    if (mapping.Value.Equals("ToRoom"))
                    {
                        try
                        {
                            if (familyInstance.ToRoom != null)
                                _repository.SetOrCreateCustomField(_sigmaFile, component,
                                    "Revit_ToRoom", mapping.Key, familyInstance.ToRoom.Name);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates custom fields on a component that absorbs another element. ID appends the
        /// element id, so "1200" becomes "1200, 1305". For other mappings, a differing non-empty
        /// value turns the existing field into "Varies (Multiple instances)". Fields missing on the
        /// component are not created here, and tokens without a matching parameter are ignored.
        /// </summary>
        private void UpdateCustomFields(Element element, ComponentElement existingComponent)
        {
            SetExportMappings(element);
            var elementParameters = element.Parameters;
            foreach (var mapping in exportMappings)
            {
                string instanceValue = null;
                if (mapping.Value.ToUpper() == "ID")
                {
                    instanceValue = element.Id.IntegerValue.ToString();
                    var idCustomFieldValue = existingComponent.CustomFieldValues
                        .Find
                        (cfv => cfv.DefinitionId == "Revit_ElementID");
                    if (idCustomFieldValue != null)
                        idCustomFieldValue.Value += $", {instanceValue}";
                }
                else
                {
                    // Search for the parameter later on instance > type > family symbol

                    var parameter = GetParameter(element, elementParameters, mapping.Value);

                    if (parameter != null)
                    {
                        instanceValue = GetParameterValue(element, parameter);
                    }

                    CustomFieldValue customFieldValue = parameter == null ? null :
                        existingComponent.CustomFieldValues
                            .Find(cfv => cfv.DefinitionId == $"Revit_{parameter.Definition.Name.Replace(" ", "_")}");

                    if (customFieldValue != null && !string.IsNullOrEmpty(instanceValue) &&
                        string.Compare(instanceValue, customFieldValue.Value) != 0)
                    {
                        customFieldValue.Value = "Varies (Multiple instances)";
                    }
                }
            }
        }

        /// <summary>
        /// Number values are converted from internal units to the parameter's display unit and
        /// rounded to two decimals, so 1234.5678 becomes 1234.57. Other storage types use the
        /// utility's text value.
        /// </summary>
        private static string GetParameterValue(Element element, Parameter parameter)
        {
            string value;
            if (parameter != null && parameter.StorageType == StorageType.Double)
            {
                value = Calculator.ConvertRevitQuantityToRealQuantity(parameter.AsDouble(), RevitUtilities.GetDisplayUnitTypeForParameter(parameter))
                    .ToString(CultureInfo.InvariantCulture);
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var roundValue))
                {
                    value = Math.Round(roundValue, 2).ToString();
                }
            }
            else
            {
                value = RevitUtilities.GetParameterValue(parameter);
            }

            return value;
        }

        /// <summary>
        /// Builds the mapping table. With ExportAllParameters, every element parameter except
        /// element-id and Yes/No ones is added with underscores in its key ("Fire Rating" under
        /// "Fire_Rating"). The standard tokens, family tokens and project parameters follow. Keys
        /// already present are kept, so the first element to supply a name fixes its mapping.
        /// </summary>
        private void SetExportMappings(Element element)
        {
            if (_config.ExportAllParameters)
            {
                foreach (Parameter parameter in element.Parameters)
                {
                    if (parameter.Definition != null
                        && parameter.StorageType != StorageType.ElementId
                        && !RevitUtilities.IsOfForgeTypeId(parameter.Definition.GetDataType(), SpecTypeId.Boolean.YesNo)
                        && !exportMappings.ContainsKey(parameter.Definition.Name.Replace(" ", "_")))
                        exportMappings.Add(parameter.Definition.Name.Replace(" ", "_"), parameter.Definition.Name);
                }

                foreach (var standardParameter in standardParameters)
                {
                    if (!exportMappings.ContainsKey(standardParameter))
                        exportMappings.Add(standardParameter, standardParameter);
                }

                foreach (var familyInstanceParameter in familyInstanceParameters)
                {
                    if (!exportMappings.ContainsKey(familyInstanceParameter))
                        exportMappings.Add(familyInstanceParameter, familyInstanceParameter);
                }

                foreach (var projectParameter in projectParameters)
                {
                    if (!exportMappings.ContainsKey(projectParameter))
                        exportMappings.Add(projectParameter, projectParameter);
                }
            }
            else
            {
                // Without ExportAllParameters the configured dictionary is used directly. When it
                // is null, the previous table stays.
                if (_config.CustomFieldMappings != null) exportMappings = _config.CustomFieldMappings;
            }
        }

        /// <summary>
        /// Walks the configured cost breakdown structure from the root, descending one level per
        /// entry and creating any missing level, and returns the deepest parent reached. Rooms get
        /// one more level of their own. The number drives the number-based levels, and buildLibrary
        /// switches to name lookup and turns off level external ids.
        /// </summary>
        private ComponentElement FindOrCreateParentComponent(
            Document document, 
            Element element,
            ExternalDataSource dataSource, 
            string numberOfComponent, 
            bool buildLibrary,
            ExportResult exportResult)
        {
            var parent = _sigmaFile.RootComponent;
            GroupByParameter costBreakdownItem = null;
            for (var i = 0; i < _config.CostBreakdownStructure.Count; ++i)
            {
                costBreakdownItem = _config.CostBreakdownStructure[i];

                var unitInfo = GetElementInfoFromRevitParameter(document, element, costBreakdownItem);
                // Entries that yield no info, such as Undefined, leave the parent unchanged and
                // move on to the next entry.
                if (unitInfo == null) continue;

                ComponentSearchResult findComponentResult;
                // The number-based types take their level from the component number instead of
                // from a Revit value, and never attach external ids to the levels they create.
                if (
                    (costBreakdownItem.ParameterType == GroupByParameterType.ContainsNumber) ||
                    (costBreakdownItem.ParameterType == GroupByParameterType.RegEx) ||
                    (costBreakdownItem.ParameterType == GroupByParameterType.RegExAdv)
                )
                {
                    findComponentResult = new ComponentSearchResult
                    {
                        Component = null,
                        ParentComponent = parent
                    };

                    // Without a number, the level is named "No " followed by the object type cost
                    // reference parameter's text, or "No number" when that text is empty. It is
                    // found or created directly under the parent.
                    if (string.IsNullOrEmpty(numberOfComponent))
                    {
                        unitInfo.Value = $"No {(string.IsNullOrEmpty(_config.ObjectTypeCostReferenceParameter.ToString()) ? "number" : _config.ObjectTypeCostReferenceParameter.ToString())}";
                        unitInfo.Id = 0;
                        
                        findComponentResult.Component = _repository.FindOrCreateComponent(unitInfo.Value, parent);
                    }
                    else if (costBreakdownItem.ParameterType == GroupByParameterType.RegEx)
                    {
                        // The value holds two wrapped parts split by ';': a pattern and a target,
                        // each with its first and last character removed. Each "$" plus group name
                        // in the target is replaced with that group's match. Pattern ^(\d\d) with
                        // target $1 on number 2134 gives "21".
                        var arr = costBreakdownItem.Value.Split(';');
                        if (arr.Length == 2)
                        {
                            var pattern = arr[0].Substring(1, arr[0].Length - 2);
                            var targetPattern = arr[1].Substring(1, arr[1].Length - 2);

                            var regex = new Regex(pattern);
                            var match = regex.Match(numberOfComponent);

                            for (var j = 0; j < match.Groups.Count; ++j)
                            {
                                var groupName = regex.GroupNameFromNumber(j);
                                targetPattern = targetPattern.Replace("$" + groupName, match.Groups[j].Value);
                            }

                            unitInfo.Value = targetPattern;
                        }

                        // The level is then looked up anywhere below the parent by whole number or
                        // name, ignoring case. When nothing matches, a new level with that name is
                        // created below.
                        unitInfo.Id = 0;
                        RecursivelyFindComponentByNumberOrText(parent, unitInfo.Value, true,
                            ref findComponentResult.Component);
                    }
                    else if (costBreakdownItem.ParameterType == GroupByParameterType.RegExAdv)
                    {
                        // The advanced form has three parts. The first is the parameter name to
                        // read the number from, used as is; the pattern and target follow, wrapped
                        // as in the RegEx case. When that parameter is missing, the pattern runs
                        // on the "(No ...)" text.
                        var arr = costBreakdownItem.Value.Split(';');
                        if (arr.Length == 3)
                        {
                            var pattern = arr[1].Substring(1, arr[1].Length - 2);
                            var targetPattern = arr[2].Substring(1, arr[2].Length - 2);

                            var retrieveNumberFrom = new GroupByParameter(GroupByParameterType.NamedParameter)
                            {
                                Value = arr[0]
                            };

                            numberOfComponent =
                                GetElementInfoFromRevitParameter(document, element, retrieveNumberFrom).Value;

                            var regex = new Regex(pattern);
                            var match = regex.Match(numberOfComponent);

                            for (var j = 0; j < match.Groups.Count; ++j)
                            {
                                var groupName = regex.GroupNameFromNumber(j);
                                targetPattern = targetPattern.Replace("$" + groupName, match.Groups[j].Value);
                            }

                            unitInfo.Value = targetPattern;
                        }

                        unitInfo.Id = 0;
                        RecursivelyFindComponentByNumberOrText(parent, unitInfo.Value, true,
                            ref findComponentResult.Component);
                    }
                    else
                    {
                        // ContainsNumber only searches the parent's direct children, and the first
                        // match wins. A child matches when the number contains the child's number
                        // ("21" matches "21.3.4") or when its name equals the number ignoring
                        // case.
                        unitInfo.Value = numberOfComponent;
                        unitInfo.Id = 0;

                        var valueToSearch = unitInfo.Value.ToLower();
                        if (parent.Components != null)
                        {
                            foreach (var child in parent.Components)
                            {
                                if ((!string.IsNullOrEmpty(child.Number.Value) &&
                                        valueToSearch.Contains(child.Number.Value.ToLower())) ||
                                    (
                                        string.Compare(valueToSearch, child.Name.Value,
                                            StringComparison.InvariantCultureIgnoreCase) == 0))
                                {
                                    findComponentResult.Component = child;
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (costBreakdownItem.ParameterType == GroupByParameterType.FixedText)
                {
                    // Find the fixed text group and use that as component
                    findComponentResult = new ComponentSearchResult
                    {
                        Component = _repository.FindOrCreateComponent(costBreakdownItem.Value, parent),
                        ParentComponent = parent
                    };
                }
                else
                {
                    // Library builds match levels by name only. Model exports first try the
                    // level's external id under the parent, and fall back to its name when no
                    // component carries that id.
                    if (buildLibrary)
                    {
                        findComponentResult = _repository.FindComponentByNameRecusively(parent, unitInfo.Value) ?? new ComponentSearchResult();
                    }
                    else
                    {
                        // Search for a component by its external data and if not found by name:
                        findComponentResult = _repository.FindComponentByExternalId(dataSource.Id, unitInfo.Id.ToString(), parent);

                        if (findComponentResult.Component == null)
                        {
                            // It's brand new or has been changed updated by hand so search for it by its name:
                            findComponentResult = _repository.FindComponentByNameRecusively(parent, unitInfo.Value) ?? new ComponentSearchResult();
                        }
                    }
                }

                // A missing level is created as a lump sum ("sum", quantity 1) named after the
                // value. Only levels taken from Revit values in a model export get the external
                // id.
                if (findComponentResult.Component == null)
                {
                    // Create the component:
                    parent = _repository.CreateComponent(parent);
                    parent.Name.Value = unitInfo.Value;
                    parent.Unit = "sum";
                    parent.SetQuantity(1);

                    if (!buildLibrary && costBreakdownItem.ParameterType != GroupByParameterType.FixedText && costBreakdownItem.ParameterType != GroupByParameterType.ContainsNumber && costBreakdownItem.ParameterType != GroupByParameterType.RegEx && costBreakdownItem.ParameterType != GroupByParameterType.RegExAdv && !buildLibrary)
                        parent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id,
                            unitInfo.Id.ToString()));
                }
                else
                {
                    // Parent component was found, try to create a new parent component from the children of the found parent component:
                    parent = findComponentResult.Component;
                    // Regex levels copy their name into an empty number, so later whole-text
                    // lookups by number also find them.
                    if (costBreakdownItem.ParameterType == GroupByParameterType.RegEx || costBreakdownItem.ParameterType == GroupByParameterType.RegExAdv)
                    {
                        if (string.IsNullOrEmpty(parent.Number.Value))
                        {
                            parent.Number.Value = parent.Name.Value;
                        }
                    }
                }
            }

            // Rooms add a room level below the breakdown, keyed "Room_<id>", unless the last
            // configured entry is one of the number or fixed-text types. With no entries at all,
            // the room goes under the root.
            if (element is Room)
            {
                if (costBreakdownItem == null || ((costBreakdownItem.ParameterType != GroupByParameterType.ContainsNumber) && (costBreakdownItem.ParameterType != GroupByParameterType.FixedText) && (costBreakdownItem.ParameterType != GroupByParameterType.RegEx) && (costBreakdownItem.ParameterType != GroupByParameterType.RegExAdv)))
                {
                    var externalId = $"Room_{element.Id.IntegerValue}";
                    var findComponentResult = _repository.FindComponentByExternalId(dataSource, externalId, _sigmaFile);
                    if (findComponentResult.Component != null)
                    {
                        // A room found again is taken out of the deleted list, so its component is
                        // kept.
                        RemoveExternalIdsForElement(exportResult, document, element, externalId);
                        parent = findComponentResult.Component;
                    }
                    else
                    {
                        // Create the component:
                        parent = _repository.CreateComponent(parent);
                        parent.Name.Value = element.Name;
                        parent.Unit = "sum";
                        parent.SetQuantity(1);
                        if (!buildLibrary)
                            parent.ExternalData.Add(
                                new ExternalDataElementItem(dataSource.Id, externalId));
                    }
                }
            }

            return parent;
        }

        /// <summary>
        /// Builds the grouping suffix for a name. For each grouping parameter, the first variation
        /// that matches the element is written as "Name=variation; ", with "$" replaced by the
        /// actual value and "No match" used when none fits. The result starts with "; " and is
        /// appended to the name; a copy without that prefix is stored as the
        /// Revit_Grouping_Interval_Match field.
        /// </summary>
        private string BuildGroupingIntervalMatch(Document document, Element element, ComponentElement component, ExportObjectType objectType)
        {
            var name = "; ";
            for (var j = 0; j < objectType.ParameterGroupings.Count; ++j)
            {
                var parameter = objectType.ParameterGroupings[j].Item1;

                // The value is read without its display unit so that numbers can be parsed: "250"
                // rather than "250 mm".
                var unitInfo = GetElementInfoFromRevitParameter(document, element, new GroupByParameter(parameter.Definition.Name), false);

                string parameterName = "";
                string matchingValue = "";
                int? matchingIndex = null;

                for (var varier = 0; varier < objectType.ParameterGroupings[j].Item2.Count; ++varier)
                {
                    var variation = objectType.ParameterGroupings[j].Item2[varier];
                    parameterName = objectType.ParameterGroupings[j].Item1.Definition.Name;

                    // Type Name is compared with the element type's name. A variation with '*' is
                    // a wildcard, "$" accepts any name, and anything else must be exactly equal.
                    if (parameter.Definition.Name.Equals("Type Name", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var elementType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                        var typeName = elementType == null ? "" : elementType.Name;

                        var match = variation.Contains('*') ? WildcardMatch.EqualsWildcard(typeName, variation, true) : variation.Equals("$") || typeName.Equals(variation);

                        matchingValue = typeName;
                        if (!match) continue;

                        matchingIndex = varier;
                        break;
                    }

                    if (parameter.Definition.Name.Equals("Family Name", StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            // A non-family-instance makes the cast throw, and the catch then
                            // compares the category name instead, using the same rules.
                            var fInstance = (FamilyInstance)element;
                            if (fInstance?.Symbol?.Family == null) continue;

                            var match = variation.Contains('*') ? WildcardMatch.EqualsWildcard(fInstance.Symbol.Family.Name, variation, true) : variation.Equals("$") || fInstance.Symbol.Family.Name.Equals(variation);

                            matchingValue = fInstance.Symbol.Family.Name;
                            if (!match) continue;
                        }
                        catch (Exception)
                        {
                            var match = variation.Contains('*') ? WildcardMatch.EqualsWildcard(element.Category.Name, variation, true) : variation.Equals("$") || element.Category.Name.Equals(variation);
                            matchingValue = element.Category.Name;
                            if (!match) continue;
                        }

                        matchingIndex = varier;
                        break;
                    }

                    var parameterDataType = parameter.Definition.GetDataType();

                    // For numbers, "*" accepts any value, "$" keeps the value itself, and anything
                    // else is read as a range. A value that does not parse ends the search with no
                    // match.
                    if (RevitUtilities.IsOfForgeTypeNumberLike(parameterDataType))
                    {
                        if (!float.TryParse(unitInfo.Value, out var val)) break;

                        if (variation.Equals("*"))
                        {
                            matchingIndex = varier;
                            break;
                        }

                        if (variation.Equals("$"))
                        {
                            matchingValue = val.ToString();
                            matchingIndex = varier;
                            break;
                        }

                        var delimiter = "";
                        var delimiters = new List<string>() { "-", "<=", ">=", "<", ">" };

                        // The delimiter is the first of "-", "<=", ">=", "<", ">" that occurs
                        // exactly once, checked in that order. "100<=200" uses "<=", and "100<200"
                        // uses "<".
                        foreach (var d in delimiters)
                        {
                            if (new Regex(Regex.Escape(d)).Matches(variation).Count == 1)
                            {
                                delimiter = d;
                                break;
                            }
                        }

                        var s = variation.Split(new[] { delimiter }, StringSplitOptions.None);

                        var condition = false;
                        string from;
                        string to;

                        switch (delimiter)
                        {
                            // "-" and "<=" include both ends, with the lower bound on the left:
                            // "100-200" matches 100 to 200. A '*' side leaves that end open, so
                            // "*-200" matches anything up to 200.
                            case "-":
                            case "<=":
                                from = s[0];
                                to = s[1];
                                if (from.Equals("*"))
                                    condition = val <= float.Parse(to);
                                else if (to.Equals("*"))
                                    condition = val >= float.Parse(from);
                                else
                                    condition = val <= float.Parse(to) && val >= float.Parse(from);
                                break;

                            // ">=" and ">" also read the left side as the lower bound and the
                            // right side as the upper. ">=" includes both ends, while ">" excludes
                            // them: "100>200" matches values strictly between 100 and 200.
                            case ">=":
                                from = s[1];
                                to = s[0];
                                if (from.Equals("*"))
                                    condition = val >= float.Parse(to);
                                else if (to.Equals("*"))
                                    condition = val <= float.Parse(from);
                                else
                                    condition = val >= float.Parse(to) && val <= float.Parse(from);
                                break;

                            // "<" excludes both ends: "100<200" matches values strictly between
                            // them, and "*<200" matches values below 200.
                            case "<":
                                from = s[0];
                                to = s[1];
                                if (from.Equals("*"))
                                    condition = val < float.Parse(to);
                                else if (to.Equals("*"))
                                    condition = val > float.Parse(from);
                                else
                                    condition = val < float.Parse(to) && val > float.Parse(from);
                                break;

                            case ">":
                                from = s[1];
                                to = s[0];
                                if (from.Equals("*"))
                                    condition = val > float.Parse(to);
                                else if (to.Equals("*"))
                                    condition = val < float.Parse(from);
                                else
                                    condition = val > float.Parse(to) && val < float.Parse(from);
                                break;
                        }

                        if (!condition) continue;

                        matchingIndex = varier;
                        break;
                    }

                    // Remaining types must be text-like, otherwise the search stops without a
                    // match. Text accepts "$", wildcards, or an exact case-sensitive match.
                    if (!RevitUtilities.IsOfForgeTypeTextLike(parameterDataType)) break;

                    if (variation.Equals("$"))
                    {
                        matchingValue = unitInfo.Value;
                        matchingIndex = varier;
                        break;
                    }

                    if (variation.Contains('*') ? WildcardMatch.EqualsWildcard(unitInfo.Value, variation, true) : unitInfo.Value.Equals(variation))
                    {
                        matchingIndex = varier;
                        break;
                    }
                }

                // With Width 250 and the variations "0-200" and "200-300", this gives
                // "Width=200-300; ".
                var value = matchingIndex.HasValue ? objectType.ParameterGroupings[j].Item2[matchingIndex.Value] : "No match";

                value = value.Equals("$") ? matchingValue : value;

                var normalizedParameterName = string.IsNullOrEmpty(parameterName) ? objectType.ParameterGroupings[j].Item1.Definition.Name : parameterName;

                name = $"{name}{normalizedParameterName}={value}; ";
            }

            name.Trim().TrimEnd(';');

            _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Grouping_Interval_Match",
            "Revit_GroupMatch", name.Substring(2));

            return name;
        }

        /// <summary>
        /// Searches the tree below parentComponent for a component whose number or name matches,
        /// checking every child on one level before descending. With matchWholeText, the number or
        /// name must equal the text, ignoring case. Otherwise a number contained in the text, or an
        /// equal name, is enough.
        /// </summary>
        private void RecursivelyFindComponentByNumberOrText(ComponentElement parentComponent, string searchFor,
            bool matchWholeText, ref ComponentElement foundComponent)
        {
            if (parentComponent == null) return;
            if (parentComponent.Components == null) return;

            foreach (var component in parentComponent.Components)
            {
                if (matchWholeText)
                {
                    if (string.Compare(component.Number.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) != 0 &&
                        string.Compare(component.Name.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) != 0) continue;
                    foundComponent = component;
                    return;
                }

                var valueToSearch = searchFor.ToLower();
                if (
                    (!string.IsNullOrEmpty(component.Number.Value) && valueToSearch.Contains(component.Number.Value.ToLower())) ||
                    (string.Compare(valueToSearch, component.Name.Value, StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                    foundComponent = component;
                    return;
                }
            }

            foreach (var component in parentComponent.Components)
            {
                RecursivelyFindComponentByNumberOrText(component, searchFor, matchWholeText, ref foundComponent);
            }
        }

        /// <summary>
        /// Recursively records every external id of the given data source found on the component
        /// and its descendants. The name kept for each id is that of the first component found to
        /// carry it.
        /// </summary>
        private static void FillListOfExternalIds(
            Dictionary<string, ExportResult.DeletedComponent> listOfExternalIds,
            string dataSourceId, 
            ComponentElement sourceComponent)
        {
            foreach (var dataId in sourceComponent.ExternalData)
            {
                if (dataId.DataSourceId == dataSourceId && !listOfExternalIds.ContainsKey(dataId.ExternalId))
                {
                    listOfExternalIds.Add(dataId.ExternalId, new ExportResult.DeletedComponent(dataId.DataSourceId, dataId.ExternalId, sourceComponent.Name.Value));
                }
            }
            foreach (var subComponent in sourceComponent.Components)
            {
                FillListOfExternalIds(listOfExternalIds, dataSourceId, subComponent);
            }
        }

        /// <summary>
        /// Turns one grouping setting into the id and text for the element. Element-based types
        /// return the Revit id and name, or a "(No ...)" text with its hash as the id.
        /// NamedParameter reads the instance, then the type. FixedText returns the unquoted text.
        /// Number-based types return id 0 and no text, for the caller to fill. Undefined and
        /// unknown types return null.
        /// </summary>
        private RevitElementInfo GetElementInfoFromRevitParameter(Document document, Element element,
            GroupByParameter configParameter, bool includeDisplayUnit = true)
        {
            switch (configParameter.ParameterType)
            {
                case GroupByParameterType.Undefined:
                    return null;
                case GroupByParameterType.Level:
                    var stairsCategoryName = LabelUtils.GetLabelFor(BuiltInCategory.OST_Stairs);
                    // Stairs are recognised by their localized category label and take their level
                    // from the base level parameter.
                    if (string.Compare(element.Category.Name, stairsCategoryName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Stairs keep their level in the base level parameter:
                        var label = LabelUtils.GetLabelFor(BuiltInParameter.STAIRS_BASE_LEVEL);
                        var param = RevitUtilities.GetParameterByName(element, label);
                        if (param == null)
                        {
                            var noLevelName = "(No Level)";
                            return new RevitElementInfo(noLevelName.GetHashCode(), noLevelName);
                        }
                        var levelElemId = param.AsElementId();
                        var levelElem = document.GetElement(levelElemId) as Level;
                        if (levelElem == null)
                        {
                            var noLevelName = "(No Level)";
                            return new RevitElementInfo(noLevelName.GetHashCode(), noLevelName);
                        }
                        return new RevitElementInfo(levelElem.Id.IntegerValue, levelElem.Name);
                    }
                    // An id of -1 is Revit's invalid element id, so the element has no level.
                    if (element.LevelId == null || element.LevelId.IntegerValue == -1)
                    {
                        var name = "(No Level)";
                        return new RevitElementInfo(name.GetHashCode(), name);
                    }
                    return new RevitElementInfo(element.LevelId.IntegerValue,
                        element.Document.GetElement(element.LevelId).Name);
                case GroupByParameterType.Category:
                    if (element.Category == null)
                    {
                        var name = "(No Category)";
                        return new RevitElementInfo(name.GetHashCode(), name);
                    }
                    return new RevitElementInfo(element.Category.Id.IntegerValue, element.Category.Name);
                case GroupByParameterType.Group:
                    if (element.GroupId == null || element.GroupId == ElementId.InvalidElementId)
                    {
                        var name = "(No Group)";
                        return new RevitElementInfo(name.GetHashCode(), name);
                    }
                    return new RevitElementInfo(element.GroupId.IntegerValue,
                        element.Document.GetElement(element.GroupId).Name);
                case GroupByParameterType.ObjectType:
                    var type = element.Document.GetElement(element.GetTypeId()) as ElementType;
                    {
                        if (type == null)
                        {
                            var name = "(No ObjectType)";
                            return new RevitElementInfo(name.GetHashCode(), name);
                        }
                        return new RevitElementInfo(type.Id.IntegerValue, type.Name);
                    }
                case GroupByParameterType.PhaseCreated:
                    if (element.CreatedPhaseId == null ||
                        element.CreatedPhaseId == ElementId.InvalidElementId)
                    {
                        var name = "(No PhaseCreated)";
                        return new RevitElementInfo(name.GetHashCode(), name);
                    }
                    return new RevitElementInfo(element.CreatedPhaseId.IntegerValue,
                        element.Document.GetElement(element.CreatedPhaseId).Name);
                case GroupByParameterType.PhaseDemolished:
                    if (element.DemolishedPhaseId == null ||
                        element.DemolishedPhaseId == ElementId.InvalidElementId)
                    {
                        var name = "(No PhaseDemolished)";
                        return new RevitElementInfo(name.GetHashCode(), name);
                    }
                    return new RevitElementInfo(element.DemolishedPhaseId.IntegerValue,
                        element.Document.GetElement(element.DemolishedPhaseId).Name);
                case GroupByParameterType.Family:
                    var fInstance = element as FamilyInstance;
                    if (fInstance == null || fInstance.Symbol == null || fInstance.Symbol.Family == null)
                    {
                        var name = "(No Family)";
                        return new RevitElementInfo(name.GetHashCode(), name);
                    }
                    return new RevitElementInfo(fInstance.Symbol.Family.Id.IntegerValue,
                        fInstance.Symbol.Family.Name);
                case GroupByParameterType.NamedParameter:
                    {
                        var parameterName = configParameter.Value;
                        var parameter = RevitUtilities.GetParameterByName(element.Parameters, parameterName);
                        if (parameter == null)
                        {
                            var elementType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                            {
                                if (elementType == null)
                                {
                                    var name = $"(No {parameterName})";
                                    return new RevitElementInfo(name.GetHashCode(), name);
                                }
                            }
                            parameter = RevitUtilities.GetParameterByName(elementType.Parameters, parameterName);
                            if (parameter == null)
                            {
                                var name = $"(No {parameterName})";
                                return new RevitElementInfo(name.GetHashCode(), name);
                            }
                        }
                        var parameterValue = GetParameterValue(element, parameter);

                        // Number values get the translated unit appended unless the caller asks
                        // otherwise, so "2.5" and "m" give "2.5 m".
                        if (parameter.StorageType == StorageType.Double)
                        {
                            var dimUnit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(parameter));
                            if (_config.UnitTranslations.ContainsKey(dimUnit))
                            {
                                dimUnit = _config.UnitTranslations[dimUnit];
                            }
                            parameterValue = includeDisplayUnit ? $"{parameterValue} {dimUnit}" : $"{parameterValue}";
                        }

                        if (string.IsNullOrEmpty(parameterValue)) parameterValue = $"(No {parameterName})";

                        return new RevitElementInfo(parameterValue.GetHashCode(), parameterValue);
                    }
                case GroupByParameterType.FixedText:
                    {
                        // One quote at each end is dropped and the rest is trimmed, so "\"Site
                        // works\"" gives "Site works".
                        var parameterValue = configParameter.Value.Trim();
                        if (parameterValue.StartsWith("\""))
                        {
                            parameterValue = parameterValue.Substring(1, parameterValue.Length - 1);
                        }
                        if (parameterValue.EndsWith("\""))
                        {
                            parameterValue = parameterValue.Substring(0, parameterValue.Length - 1);
                        }
                        parameterValue = parameterValue.Trim();
                        return new RevitElementInfo(parameterValue.GetHashCode(), parameterValue);
                    }
                case GroupByParameterType.ContainsNumber:
                case GroupByParameterType.RegEx:
                case GroupByParameterType.RegExAdv:
                    return new RevitElementInfo(0, null);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reloads the named file, removes each listed component from its parent after finding it
        /// by data source and external id, and saves. Ids that are no longer found are skipped.
        /// Apart from the list it is given, it uses no state left by Export.
        /// </summary>
        internal void DeleteComponentsFromSigmaFile(Dictionary<string, ExportResult.DeletedComponent> deletedComponents, string sigmaFileName)
        {
            var dataProvider = new XmlFileDataProvider(sigmaFileName);
            _sigmaFile = _repository.Load(dataProvider);

            foreach (var deletedComponent in deletedComponents.Values)
            {
                var foundComponent = _repository.FindComponentByExternalId(deletedComponent.DataSourceId, deletedComponent.ExternalId, _sigmaFile);
                if (foundComponent != null && foundComponent.ParentComponent != null)
                {
                    foundComponent.ParentComponent.Components.Remove(foundComponent.Component);
                }
            }

            _repository.Save(dataProvider, _sigmaFile);
        }

        #endregion
    }
}
