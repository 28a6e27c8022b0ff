/*
 * Exports elements from the active Revit document into a SigmaFile cost file or project library,
 * and merges into the target file when it already exists. Export loads the target or a template,
 * finds or creates the ExternalDataSource that ties this model to the file, and collects elements
 * through category filters. For each element it builds a component, places it under the cost
 * breakdown chain from FindOrCreateParentComponent, then adds custom fields, materials and
 * room-derived components. External ids of this data source already in the file are gathered first
 * and struck off as elements are processed. What remains is returned, so
 * DeleteComponentsFromSigmaFile can later remove those components from the saved file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2018.ImportUtilities;
using AlviRia.Sigma.Model;
using System.Globalization;
using AlviRia.Sigma.Integrations.Revit2018.ImportElement;

namespace AlviRia.Sigma.Integrations.Revit2018
{
    /// <summary>
    /// Holds the state of one export session. The constructor picks the target file and its type,
    /// Export fills and saves it, and DeleteComponentsFromSigmaFile prunes the leftovers.
    /// _sigmaFile and exportMappings are rewritten during Export and carry over into later calls on
    /// the same instance.
    /// </summary>
    public class SigmaFileExporter
    {
        /// <summary>
        /// Repository used for every load, search, create and save on the file. Its SortBy setting
        /// is assigned just before the save at the end of Export.
        /// </summary>
        private readonly SigmaFileRepository _repository;
        /// <summary>
        /// Starts as the repository's default file. Export replaces it with the loaded target or
        /// template when one exists, and DeleteComponentsFromSigmaFile replaces it again with a
        /// fresh load from disk.
        /// </summary>
        private SigmaFile _sigmaFile;
        /// <summary>
        /// Target path, which is SigmaFileName normally and LibraryFileName when the constructor
        /// builds a library. It also decides the folder and base name of the log files.
        /// </summary>
        private string _sigmaFileName;
        /// <summary>
        /// Export settings read throughout the class. SetExportMappings may assign its
        /// CustomFieldMappings dictionary to exportMappings by reference, so that dictionary is
        /// shared with this class.
        /// </summary>
        private ExportConfiguration.ExportConfiguration _config;

        // List of shared and project parameters to be populated from Revit
        private List<string> projectParameters;
        /// <summary>
        /// Names that SetComponentCustomFields resolves through FamilyInstance properties (the
        /// instance name and its rooms) rather than only as parameters. With ExportAllParameters
        /// each is also added to exportMappings, using the name as both key and value.
        /// </summary>
        private List<string> familyInstanceParameters = new List<string>() { "Family", "Room", "FromRoom", "ToRoom" };
        /// <summary>
        /// Pseudo-parameter names handled by the special-field checks in SetComponentCustomFields.
        /// When all parameters are exported they are added to exportMappings under their own name.
        /// </summary>
        private List<string> standardParameters = new List<string>() { "Level", "ObjectType", "PhaseCreated", "PhaseDemolished", "Category", "Direction" };

        // Custom fields to export to Sigma
        private Dictionary<string, string> exportMappings = new Dictionary<string, string>();

        /// <summary>
        /// Pairs a grouping value's text with an integer id. The id becomes an external id on cost
        /// breakdown components and the text becomes their name. For values not backed by a Revit
        /// element the id is the text's GetHashCode, so equal texts give equal ids within one
        /// process.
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

        /// <summary>
        /// Provider type written on new data sources. It is also the first type tried when looking
        /// for this model's existing data source.
        /// </summary>
        public static string RevitExternalDataProviderTypeName = "Autodesk Revit";

        /// <summary>
        /// Always starts from the repository's default file, which Export may replace later. When
        /// buildLibrary is set, ImportExportFormUtils adjusts the cost breakdown structure for a
        /// project library, the file type becomes Library, and output goes to LibraryFileName
        /// instead of SigmaFileName.
        /// </summary>
        public SigmaFileExporter(ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            _repository = new SigmaFileRepository();
            _sigmaFile = _repository.CreateDefaultSigmaFile();

            _sigmaFileName = config.SigmaFileName;
            _config = config;

            if (buildLibrary)
            {
                ImportExportFormUtils.SetCostBreakdownStructureForProjectLibrary(_config);
                _sigmaFile.FileType = SigmaFileFileType.Library;
                _sigmaFileName = _config.LibraryFileName;
            }
        }

        /// <summary>
        /// Writes one "name: value" line to the detailed log, printing null when the element is
        /// missing.
        /// </summary>
        private void WriteElementPropertyName(string name, Element elementProperty, StreamWriter sw)
        {
            if (elementProperty == null)
                sw.WriteLine($"{name}: null");
            else
                sw.WriteLine($"{name}: {elementProperty.Name}");
        }

        /// <summary>
        /// Prints the id's own string form rather than an element name, so group, level and phase
        /// ids appear as ids in the detailed log.
        /// </summary>
        private void WriteElementPropertyName(string name, ElementId elementProperty, StreamWriter sw)
        {
            if (elementProperty == null)
                sw.WriteLine($"{name}: null");
            else
                sw.WriteLine($"{name}: {elementProperty}");
        }

        /// <summary>
        /// Logs one element as a tab-separated row in the summary log and as a multi-section entry
        /// in the detailed log. Export opens the two writers of each pair together or not at all,
        /// and this method checks only the summary writer before using both. Null writers, as
        /// passed when logging is off, make the call do nothing.
        /// </summary>
        private void WriteRevitElement(Element element, StreamWriter log, StreamWriter detailedLog)
        {
            if (log != null)
            {
                detailedLog.WriteLine();

                // Reading Name or Category can throw for some elements, so each falls back to "?"
                // instead of aborting the whole export.
                string name = "";
                try
                {
                    name = element.Name;
                }
                catch
                {
                    name = "?";
                }
                
                
                string cat = "";
                try
                {
                    cat = element.Category == null ? "" : element.Category.Name;
                }
                catch
                {
                    cat = "?";
                }

                // Row layout matches the header Export writes: Name, Category, Type, Id, separated
                // by tabs.
                log.WriteLine($"{name}\t{cat}\t{element.GetType().FullName}\t{element.Id.IntegerValue}");

                string info = $"{name} (Category: {cat} - Type: {element.GetType().FullName})";
                detailedLog.WriteLine($"{info}");
                // Underlines the heading with one dash per character, so a 40-character heading
                // gets 40 dashes.
                for (int i = 0; i < info.Length; i++)
                    detailedLog.Write("-");
                detailedLog.WriteLine();

                // The type element is looked up once and reused for the ObjectType line and for
                // the type-parameter section below. It is null for elements without a type, and
                // the type section is then skipped.
                var elementType = element.Document.GetElement(element.GetTypeId()) as ElementType;

                detailedLog.WriteLine(string.Format($"Id: {element.Id.IntegerValue.ToString()}"));
                WriteElementPropertyName("DesignOption", element.DesignOption, detailedLog);
                WriteElementPropertyName("Group", element.GroupId, detailedLog);
                WriteElementPropertyName("Level", element.LevelId, detailedLog);
                WriteElementPropertyName("ObjectType", elementType, detailedLog);
                WriteElementPropertyName("PhaseCreated", element.CreatedPhaseId, detailedLog);
                WriteElementPropertyName("PhaseDemolished", element.DemolishedPhaseId, detailedLog);
                detailedLog.WriteLine();

                // Lists every instance parameter with its value, display unit and parameter type.
                // Parameters without a Definition are skipped because the name and type are read
                // from it.
                foreach (Parameter param in element.Parameters)
                {
                    if (param.Definition == null)
                        continue;

                    var name2 = param.Definition.Name;

                    var val = RevitUtilities.GetParameterValue(param);

                    string du = "";
                    // Reading DisplayUnitType can throw for some parameters, so "?" is written
                    // instead and the loop continues.
                    try
                    {
                        du = param.DisplayUnitType.ToString();
                    }
                    catch
                    {
                        du = "?";
                    }

                    string pt = param.Definition.ParameterType.ToString();

                    detailedLog.WriteLine($"{name2}: {val} (unit:{du}; type:{pt})");
                }

                // Type parameters are indented under their own heading, so they can be told apart
                // from instance parameters with the same name.
                if (elementType != null)
                {
                    detailedLog.WriteLine();
                    detailedLog.WriteLine("    ObjectType parameters");
                    detailedLog.WriteLine("    ---------------------");
                    detailedLog.WriteLine($"    Name: {elementType.Name}");
                    foreach (Parameter param in elementType.Parameters)
                    {
                        if (param.Definition == null)
                            continue;

                        var name2 = param.Definition.Name;
                        var val = RevitUtilities.GetParameterValue(param);

                        string du = "";
                        try
                        {
                            du = param.DisplayUnitType.ToString();
                        }
                        catch
                        {
                            du = "?";
                        }

                        detailedLog.WriteLine($"    {name2}: {val} ({du})");
                    }
                }

                // The category section lists the category id, its name and the names of its direct
                // subcategories.
                if (element.Category != null)
                {
                    detailedLog.WriteLine();
                    detailedLog.WriteLine("    Category parameters");
                    detailedLog.WriteLine("    -------------------");
                    detailedLog.WriteLine($"    Id: {element.Category.Id}");
                    detailedLog.WriteLine($"    Name: {element.Category.Name}");
                    detailedLog.WriteLine($"    Subcategories:");
                    foreach (Category subCategory in element.Category.SubCategories)
                    {
                        detailedLog.WriteLine($"    {subCategory.Name}");
                    }
                }

                // Only family instances that have a symbol get the last section. Every other
                // element ends its detailed entry here.
                FamilyInstance familyInstance = element as FamilyInstance;
                if (familyInstance == null)
                    return;

                FamilySymbol familySymbol = familyInstance.Symbol;
                if (familySymbol == null)
                    return;

                detailedLog.WriteLine();
                detailedLog.WriteLine("    FamilySymbol parameters");
                detailedLog.WriteLine("    -----------------------");
                detailedLog.WriteLine($"    Id: {familySymbol.Id}");
                detailedLog.WriteLine($"    Name: {familySymbol.Name}");
                foreach (Parameter param in familySymbol.Parameters)
                {
                    if (param.Definition == null)
                        continue;

                    var name2 = param.Definition.Name;
                    var val = RevitUtilities.GetParameterValue(param);

                    string du = "";
                    try
                    {
                        // Unlike the two loops above, this one gets the unit through
                        // RevitUtilities.GetDisplayUnitTypeForParameter. Failures still fall back
                        // to "?".
                        du = RevitUtilities.GetDisplayUnitTypeForParameter(param).ToString();
                    }
                    catch (Exception)
                    {
                        du = "?";
                    }

                    detailedLog.WriteLine($"    {name2}: {val} ({du})");
                }

            }
        }

        /// <summary>
        /// Runs one export and returns an ExportResult. Its ExternalIdListOfDeletedComponents holds
        /// the external ids of this model's data source that were in the file but were not struck
        /// off by any processed element. The file is saved before returning, so the caller can pass
        /// that list to DeleteComponentsFromSigmaFile. guid identifies the model and is passed by
        /// ref into ExtensibleStorage.
        /// </summary>
        internal ExportResult Export(ref Guid guid, ExternalCommandData commandData, ProgressBarForm progressBar)
        {
            if (commandData == null)
                throw new ArgumentNullException("commandData");
            if (progressBar == null)
                throw new ArgumentNullException("progressBar");
            // When no category filter is built, the collector below takes every non-type element.
            // An empty category selection is therefore rejected here unless ExportAllCategories is
            // set.
            if (_config.Categories.Count == 0 && !_config.ExportAllCategories)
                throw new ArgumentException("No categories selected to export");

            ExportResult result = new ExportResult();

            // Provider bound to the target path. It serves the load below and the save at the end
            // of the export.
            XmlFileDataProvider dataProvider = new XmlFileDataProvider(_sigmaFileName);
            Document document = commandData.Application.ActiveUIDocument.Document;

            // Set project parameters for usage throughout the export form.
            RevitUtilities.RetrieveProjectParameters(document);
            // projectParameters must be set before any element is processed, because
            // SetExportMappings iterates it when ExportAllParameters is on.
            projectParameters = RevitUtilities.AllProjectParameters;

            // Look for existing external object & file
            ExternalDataSource dataSource = null;

            // An existing target file is merged into. Otherwise the export starts from a template
            // when one is enabled, named and present on disk, or else from the default file made
            // in the constructor.
            if (File.Exists(_sigmaFileName))
            {
                _sigmaFile = _repository.Load(dataProvider); // parses the file

                if (_sigmaFile != null)
                {
                    // Search system for external data for this model based on GUID value, otherwise determine if this is the first export of the project
                    dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "guid", "{" + guid.ToString() + "}", _sigmaFile);

                    if (dataSource == null)
                    {
                        // Fallback lookups run in order: project number, then document path under
                        // the current provider type, then document path under the "Autodesk Revit
                        // 9.1" provider type. The first hit wins.
                        dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "projectnumber", commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number, _sigmaFile);

                        if (dataSource == null)
                        {
                            dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "path", commandData.Application.ActiveUIDocument.Document.PathName, _sigmaFile);
                            if (dataSource == null)
                                dataSource = _repository.FindExternalDataSourceByTypeAndProperty("Autodesk Revit 9.1", "path", document.PathName, _sigmaFile);
                        }
                        if (dataSource != null)
                        {
                            // A data source found by a fallback key is renamed to the current
                            // GUID. The next export then finds it by GUID directly.
                            dataSource.Name = "{" + guid.ToString() + "}";  // Might need to update name to latest revision - How do we cope with consolidated model settings?
                        }
                    }
                }
            }
            else
            {
                if (_config.UseTemplateFile && !string.IsNullOrEmpty(_config.TemplateFileName) && File.Exists(_config.TemplateFileName))
                {
                    XmlFileDataProvider templateDataProvider = new XmlFileDataProvider(_config.TemplateFileName);
                    _sigmaFile = _repository.Load(templateDataProvider);
                }
            }

            // freshExport marks a data source created in this run. No existing component can refer
            // to it, so the delete list stays empty and the per-element strike-off at the end of
            // the loop is skipped.
            bool freshExport = false;
            if (dataSource == null)
            {
                freshExport = true;

                dataSource = new ExternalDataSource();
                int count = 0;
                // Picks the first unused id in the sequence Revit_1, Revit_2 and so on. With
                // Revit_1 and Revit_2 already present, the loop stops at Revit_3.
                do
                {
                    count++;
                    dataSource.Id = string.Format($"Revit_{count}");
                } while (_repository.FindExternalDataSourceById(dataSource.Id, _sigmaFile) != null);
                dataSource.Name = "{" + guid.ToString() + "}";
                dataSource.Provider.Type = RevitExternalDataProviderTypeName;
                // Project number and path are stored so later exports can still match this source
                // when the GUID lookup fails.
                dataSource.Provider.SetPropertyValue("projectnumber", document.ProjectInformation.Number);
                dataSource.Provider.SetPropertyValue("path", document.PathName);                
                _sigmaFile.ProjectData.ExternalDataSources.Add(dataSource);
            }
            else
            {
                // Prepare the list of external ids, but remove all existing
                FillListOfExternalIds(result.ExternalIdListOfDeletedComponents, dataSource.Id, _sigmaFile.RootComponent);
            }

            // Creates the target directory if needed, so both the log files and the final save
            // have a folder to write to.
            FileInfo fileInfo = new FileInfo(_sigmaFileName);
            fileInfo.Directory.Create();

            StreamWriter writer = null;
            StreamWriter writerNonExported = null;
            StreamWriter writerDetailed = null;
            StreamWriter writerDetailedNonExported = null;

            try
            {
                if (_config.LogExportedObjects)
                {
                    // Log names are the target name without its extension plus a suffix. For
                    // example, Tower.xml gives Tower.ExportedObjects.txt in the same folder.
                    writer = new StreamWriter($"{fileInfo.DirectoryName}/{fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length)}.ExportedObjects.txt");
                    writer.WriteLine("Name\tCategory\tType\tId");

                    writerDetailed = new StreamWriter($"{fileInfo.DirectoryName}/{fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length)}.ExportedObjectsDetailed.txt");
                }

                // Non-exported logs use the same pair layout. Each writer stays null when its
                // option is off, and WriteRevitElement then skips it.
                if (_config.LogNonExportedObjects)
                {
                    writerNonExported = new StreamWriter($"{fileInfo.DirectoryName}/{fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length)}.NonExportedObjects.txt");
                    writerNonExported.WriteLine("Name\tCategory\tType\tId");

                    writerDetailedNonExported = new StreamWriter($"{fileInfo.DirectoryName}/{fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length)}.NonExportedObjectsDetailed.txt");
                }

                _config.SetIsPresentFlag(true);

                // Configuration data built from the document and its extensible storage. It is
                // passed to ElementFactory for every element and, with ExportAllCategories, builds
                // the category filters.
                var configData = new ExportConfigurationData(document, SigmaRevitToolsApplication.ExtensibleStorage(ref guid, document));

                // Build filter for the selected categories and export types
                IList<ElementCategoryFilter> categoryList = new List<ElementCategoryFilter>();
                if (_config.ExportAllCategories)
                {
                    configData.PopulateFiltersFromModel(categoryList);
                }
                else
                {
                    // Adds one category filter per configured category that has at least one
                    // object type with Export set. The break stops after the first such object
                    // type, so a category is added only once.
                    foreach (var category in _config.Categories)
                    {
                        foreach (var objectType in category.Value.ObjectTypes)
                        {
                            if (objectType.Value.Export) // Only add categories with Export Tpe set to include
                            {
                                ElementId categoryId = new ElementId(category.Value.Id);
                                if (categoryId != null)
                                {
                                    categoryList.Add(new ElementCategoryFilter(categoryId));
                                    break;
                                }
                            }
                        }
                    }
                }

                LogicalOrFilter filter = null;
                // The filters are combined with OR, so an element in any selected category passes.
                // With an empty list, no category filter is applied at all.
                if (categoryList.Count > 0)
                    filter = new LogicalOrFilter(categoryList.ToList<ElementFilter>());

                // Get Elements to Export

                FilteredElementCollector collector = new FilteredElementCollector(document);
                if (filter != null)
                    collector.WherePasses(filter);
                // Element types are excluded, so only instances and other non-type elements are
                // exported.
                collector.WhereElementIsNotElementType();

                // Count runs the collector once and ToElements below runs it again. The count sets
                // the progress bar range and the feedback text.
                int count = collector.Count();
                string feedback = "Exporting {0} elements to Sigma...";
                bool isLibrary = false;


                // A library file changes the progress text and sets isLibrary. isLibrary later
                // suppresses external ids, quantity merging, materials and adjacent-element
                // components.
                if (_sigmaFile.FileType == SigmaFileFileType.Library)
                {
                    feedback = "Exporting {0} element types to Project Library...";
                    isLibrary = true;
                }

                progressBar.Maximum = count;
                progressBar.Text = string.Format(feedback, count.ToString());

                // The root component takes the document title with ".rvt" removed, so "Tower.rvt"
                // becomes "Tower".
                if (document.Title != null)
                    _sigmaFile.RootComponent.Name.Value = document.Title.Replace(".rvt", "");



                // When an operation parameter is configured, the Operation column is switched on
                // in the contents sheet. Any missing settings objects are created on the way.
                if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
                {
                    if (_sigmaFile.ProjectSettings == null)
                        _sigmaFile.ProjectSettings = new ProjectSettings();
                    if (_sigmaFile.ProjectSettings.ContentsSheet == null)
                        _sigmaFile.ProjectSettings.ContentsSheet = new ContentsSheet();
                    if (_sigmaFile.ProjectSettings.ContentsSheet.Columns == null)
                        _sigmaFile.ProjectSettings.ContentsSheet.Columns = new ColumnState();
                    _sigmaFile.ProjectSettings.ContentsSheet.Columns.Operation = Check.True;
                    _sigmaFile.ProjectSettings.ContentsSheet.Columns.OperationSpecified = true;
                }

                if (!_config.AllObjectTypesItemized)
                {
                    _repository.ClearValuesForDataSource(dataSource.Id, _sigmaFile.RootComponent);
                }

                // Organise elements within Sigma as they exist in Revit, if either of the following evaluate to true.
                // 1. The config is not using the category selection options, i.e. export of all Revit Categories with appropiate export types.
                //  OR
                // The user has selected to "auto subdivide by Revit category" this is only used when 'selecting' Revit categories to export and not 
                // 'all' Revit categories.
                bool itemizeElements = _config.Categories.Count == 0 ? _config.ItemizeElements : false;

                // For each element: ask ElementFactory how to import it, log it, find or make its
                // component, fill it, place it under its cost breakdown parent, then add materials
                // and room-derived components.
                foreach (Element element in collector.ToElements())
                {
                    progressBar.IncrementValue();

                    if (element == null)
                        continue;

                    // Get the import element defining how this element is to be imported
                    IRevitImportElement importElement = ElementFactory.GetImportElement(element, _config, configData, itemizeElements, isLibrary);
                    // A null import element means the element is not exported. It is written only
                    // to the non-exported logs.
                    if (importElement == null)
                        WriteRevitElement(element, writerNonExported, writerDetailedNonExported);
                    else
                    {



                        WriteRevitElement(element, writer, writerDetailed);

                        // Returns non nun if exit component for element and not itemized within the project
                        string externalId = element.Id.IntegerValue.ToString();
                        // The element's integer id serves as its external id. The search returns
                        // the component carrying that id for this data source, together with that
                        // component's parent.
                        ComponentSearchResult componentSearchResult = _repository.FindComponentByExternalId(dataSource, externalId, _sigmaFile);

                        // componentExisted is true when the search found no component, and every
                        // branch below reads it that way.
                        bool componentExisted = componentSearchResult.Component == null;

                        ComponentElement component = null;

                        // if itemize = false & componentExisted = false then set qty = 0

                        // If element is to be itemized always create a new component or if not itemized but component does not exist already.
                        if (importElement.Itemize)
                        {
                            // Itemized: a new zero-quantity component is created when no component
                            // carries this id yet. Otherwise the existing one is reused and
                            // refilled.
                            if (componentExisted)
                            {
                                component = _repository.CreateComponent();
                                component.SetQuantity(0);
                            }
                            else component = componentSearchResult.Component;
                        }
                        else
                        {
                            // Not itemized: always a fresh component. Below it is either added
                            // under the parent or folded into an existing component with the same
                            // name and unit.
                            component = _repository.CreateComponent();
                            component.SetQuantity(0);
                        }
                        
                        // Keeps an existing component's name across PopulateSigmaComponent. A
                        // reused component named "Wall A" stays "Wall A" even if the element's
                        // type name changed. For a new component the saved name is empty, so the
                        // populated name stands.
                        string name = component.Name.Value == null ? "" : component.Name.Value;
                        importElement.PopulateSigmaComponent(component, document, _config, isLibrary);
                        if (name.Length > 0) component.Name.Value = name;

                        // Unit text is mapped through UnitTranslations. An entry from "m²" to "m2"
                        // rewrites that unit, and units without an entry stay unchanged.
                        if (component.Unit != null && _config.UnitTranslations.ContainsKey(component.Unit))
                            component.Unit = _config.UnitTranslations[component.Unit];

                        // Check if the element is part of an design option - only add top level design options and ignore all subelemen
                        bool alt = (element.DesignOption == null || element.DesignOption.IsPrimary);

                        // Only add elements with any quantity, or empty elements if formulas have been created for them
                        if ((component.GetRegulatedQuantity() != 0 || component.HasFormula) && alt)
                        {
                            if (component.Unit != null && _config.UnitTranslations.ContainsKey(component.Unit))
                                component.Unit = _config.UnitTranslations[component.Unit];

                            // Apply default element cost reference number if it exists
                            if (_config.ElementCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
                            {
                                // The element cost reference is read from the element or its type.
                                // If it yields an empty value, the object-type cost reference on
                                // the next statement is tried.
                                component.Number.Value = RevitUtilities.GetParameterValueFromElementOrType(element, _config.ElementCostReferenceParameter);
                            }

                            // Apply object type cost reference to element if element cost reference is not set
                            if (string.IsNullOrEmpty(component.Number.Value) && _config.ObjectTypeCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
                                component.Number.Value = RevitUtilities.GetParameterValueFromElementOrType(element, _config.ObjectTypeCostReferenceParameter);

                            // Category and Operation are only overwritten when their parameters
                            // are configured. Otherwise the values set by PopulateSigmaComponent
                            // remain.
                            if (_config.CategoryParameter.ParameterType != GroupByParameterType.Undefined)
                                component.Category = RevitUtilities.GetParameterValueFromElementOrType(element, _config.CategoryParameter);

                            if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
                                component.Operation = RevitUtilities.GetParameterValueFromElementOrType(element, _config.OperationParameter);

                            // The last fallback for the name is the category in parentheses, such
                            // as "(Walls)". Elements without a category keep an empty name.
                            if (string.IsNullOrEmpty(component.Name.Value))
                            {
                                if (element.Category != null)
                                    component.Name.Value = $"({element.Category.Name})";
                            }

                            // Add the component to it's parent
                            ComponentElement parentComponent = FindOrCreateParentComponent(document,
                                element, dataSource, component.Number.Value, isLibrary, result);

                            // oldQuantity records the consolidated component's regulated quantity
                            // before this element is added. The material code below uses it to
                            // rescale per-unit material quantities.
                            double oldQuantity = 0;
                            // Handles a non-itemized element previously counted in a component
                            // whose unit differs (compared ignoring case). The element is
                            // detached: its external id is removed and the parent is cleared, so
                            // the name-and-unit branch below places it anew.
                            if (!importElement.Itemize && componentSearchResult.ParentComponent != null && string.Compare(component.Unit, componentSearchResult.Component.Unit, true) != 0)
                            {
                                // Remove external id because the old component is no longer applicable
                                componentSearchResult.Component.ExternalData.Remove(new ExternalDataElementItem(dataSource.Id, externalId));
                                componentSearchResult.ParentComponent = null;
                            }

                            // This branch covers itemized elements and non-itemized ones already
                            // counted in a component. The else branch handles non-itemized
                            // elements that have no current component.
                            if (importElement.Itemize || componentSearchResult.ParentComponent != null)
                            {
                                // When nothing was found, the component is new and must be
                                // attached. A reused itemized component stays under its current
                                // parent even if the cost breakdown now points elsewhere.
                                if (componentExisted)
                                {
                                    _repository.AddComponentToParent(component, parentComponent);
                                }
                                // New or itemized components get all their custom fields set. An
                                // existing consolidated component only has its fields reconciled
                                // by UpdateCustomFields.
                                if (importElement.Itemize || componentExisted)
                                {
                                    SetComponentCustomFields(element, component);                                   

                                    // The external id is added only to a component created in this
                                    // run, since a found one already carries it. Libraries get no
                                    // external ids.
                                    if (componentExisted && !isLibrary)
                                    {
                                        component.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, externalId));
                                    }
                                    
                                }
                                else
                                {
                                    //This method is only used if the component was not itemised which logically is that all elements that calc against this componeent are the same object type
                                    ComponentElement existingComponent = componentSearchResult.Component;
                                    if (!isLibrary)
                                    {   // Needs to use QuantityUnRegulated & GetRegulatedQuantity because the unit may be different between this and the
                                        // other components, and they need to have their unit coefficients taken into account
                                        oldQuantity = existingComponent.GetRegulatedQuantity();
                                        // Adds this element's unregulated quantity to the total,
                                        // so 4 + 2 gives 6. oldQuantity keeps the regulated value
                                        // from before the addition.
                                        existingComponent.SetQuantity(existingComponent.QuantityUnregulated + component.QuantityUnregulated);
                                    }
                                    UpdateCustomFields(element, existingComponent);
                                    // From here on, component refers to the consolidated
                                    // component, so the cost price and materials below apply to
                                    // it.
                                    component = existingComponent;
                                }
                            }
                            else
                            {
                                // Move the component under the new parent
                                ComponentElement existingComponent = _repository.FindComponentByName(parentComponent, component.Name.Value, component.Unit);
                                // If no component with this name and unit exists under the parent,
                                // the new component is attached with full custom fields. Otherwise
                                // its quantity is folded into the existing one, which then takes
                                // its place.
                                if (existingComponent == null)
                                {
                                    _repository.AddComponentToParent(component, parentComponent);
                                    SetComponentCustomFields(element, component);
                                }
                                else
                                {
                                    if (!isLibrary)
                                    {   // Needs to use QuantityUnRegulated & GetRegulatedQuantity because the unit may be different between this and the
                                        // other components, and they need to have their unit coefficients taken into account
                                        oldQuantity = existingComponent.GetRegulatedQuantity();
                                        existingComponent.SetQuantity(existingComponent.QuantityUnregulated + component.QuantityUnregulated);
                                    }
                                    UpdateCustomFields(element, existingComponent);
                                    component = existingComponent;
                                }

                                // Assign external data to the component for the new parent
                                if (!isLibrary)
                                {
                                    // The element's id is attached to whichever component now
                                    // holds it, so the next export finds the element by external
                                    // id.
                                    component.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, externalId));
                                }
                            }

                            // Update cost price if specified
                            if (_config.UpdateCostPrice)
                            {
                                // The unit price comes from a parameter named "Cost" on the
                                // element or its type. Missing or unparsable text gives 0, because
                                // TryParse sets its out value to 0 on failure. Parsing uses the
                                // current culture.
                                string sUnitCost = RevitUtilities.GetParameterValueFromElementOrType(element, new GroupByParameter(GroupByParameterType.NamedParameter, "Cost"));
                                double unitCost = 0;
                                double.TryParse(sUnitCost, out unitCost);
                                component.UnitPrice = unitCost;
                            }

                            // Add elements' materials
                            if (!isLibrary)
                            {
                                var materialCollection = new RevitMaterialCollection();
                                // GetMaterialIds(false) returns the element's non-paint materials.
                                // Each is exported only when the object type's material settings
                                // enable it with a quantity field.
                                foreach (ElementId materialId in element.GetMaterialIds(false))
                                {
                                    Material material = element.Document.GetElement(materialId) as Material;
                                    if (material == null)
                                        continue;

                                    ExportMaterial exportMaterial = importElement.ObjectType.Materials[material.Id.IntegerValue];
                                    if (exportMaterial == null || !exportMaterial.Export || exportMaterial.ExportQuantityField == ExportMaterialQuantityFields.Undefined)
                                        continue;

                                    // Material components are children of the element component
                                    // and are found by the text "Material: " plus the material
                                    // name. Repeated exports and consolidated elements therefore
                                    // reuse the same child.
                                    string materialName = $"Material: {material.Name}";
                                    ComponentElement materialComponent = null;

                                    // Look for existing material component by name
                                    if (component.Components != null)
                                        foreach (var c in component.Components)
                                        {
                                            if (c.Name.Value == materialName)
                                            {
                                                materialComponent = c;
                                                break;
                                            }
                                        }

                                    // Create new material component if one wasn't found
                                    if (materialComponent == null)
                                    {
                                        materialComponent = _repository.CreateComponent(component);
                                        materialComponent.SetQuantity(0);
                                        materialComponent.Name.Value = materialName;
                                    }

                                    // Set quantity
                                    double quantity = 0;
                                    switch (exportMaterial.ExportQuantityField)
                                    {
                                        case ExportMaterialQuantityFields.Area:
                                            DisplayUnitType areaDisplayUnit;
                                            // With the Default export unit, the document's area
                                            // display unit is used. Otherwise the configured unit
                                            // is mapped to a Revit display unit. That unit names
                                            // the component and converts the raw area.
                                            if (exportMaterial.ExportUnit == ExportUnits.Default)
                                                areaDisplayUnit = document.GetUnits().GetFormatOptions(UnitType.UT_Area).DisplayUnits;
                                            else
                                                areaDisplayUnit = RevitUtilities.GetRevitDisplayUnitType((ExportUnits)exportMaterial.ExportUnit);
                                            materialComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(areaDisplayUnit);
                                            if (materialComponent.Unit != null && _config.UnitTranslations.ContainsKey(materialComponent.Unit))
                                                materialComponent.Unit = _config.UnitTranslations[materialComponent.Unit];
                                            // GetMaterialArea returns Revit internal units (square
                                            // feet). ConvertRevitQuantityToRealQuantity turns the
                                            // value into the chosen display unit.
                                            quantity = element.GetMaterialArea(materialId, false);
                                            quantity = Calculator.ConvertRevitQuantityToRealQuantity(quantity, areaDisplayUnit);
                                            break;
                                        case ExportMaterialQuantityFields.Volume:
                                            DisplayUnitType volumeDisplayUnit;
                                            if (exportMaterial.ExportUnit == ExportUnits.Default)
                                                volumeDisplayUnit = document.GetUnits().GetFormatOptions(UnitType.UT_Volume).DisplayUnits;
                                            else
                                                volumeDisplayUnit = RevitUtilities.GetRevitDisplayUnitType((ExportUnits)exportMaterial.ExportUnit);
                                            materialComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(volumeDisplayUnit);
                                            if (materialComponent.Unit != null && _config.UnitTranslations.ContainsKey(materialComponent.Unit))
                                                materialComponent.Unit = _config.UnitTranslations[materialComponent.Unit];
                                            // Volume follows the same steps, using the document's
                                            // volume units and GetMaterialVolume.
                                            quantity = element.GetMaterialVolume(materialId);
                                            quantity = Calculator.ConvertRevitQuantityToRealQuantity(quantity, volumeDisplayUnit);
                                            break;
                                        default:
                                            // Only Area and Volume are handled. Any other value
                                            // stops the whole export with an exception, and the
                                            // finally block still closes the logs.
                                            throw new ApplicationException("Unknown export materials enum value");
                                    }
                                    // Material quantity is stored per unit of the parent
                                    // component. Itemized: material total over element quantity,
                                    // so 12 m² over 4 units gives 3. Consolidated: old quantity 4
                                    // at 3 per unit, plus 6 m² more on a new total of 6, gives
                                    // (4×3+6)/6 = 3.
                                    if (importElement.Itemize)
                                        materialComponent.SetQuantity(quantity / component.GetRegulatedQuantity());
                                    else
                                        materialComponent.SetQuantity((oldQuantity * materialComponent.GetRegulatedQuantity() + quantity) / component.GetRegulatedQuantity());

                                    // Set material number
                                    materialComponent.Number.Value = RevitUtilities.GetParameterValue(material.Parameters, "Keynote");
                                }

                                // Add adjacent elements
                                foreach (ExportAdjacentElement adjacentElement in importElement.ObjectType.AdjacentElements.Values)
                                {
                                    // Adjacent-element options apply only to rooms. Each enabled
                                    // option derives extra components from the room rather than
                                    // from the element's own quantities.
                                    if (!adjacentElement.Export)
                                        continue;

                                    // Only the wall and floor options are handled; other ids fall
                                    // through and add nothing.
                                    switch (adjacentElement.Id)
                                    {
                                        case (int)ExportAdjacentElements.Walls_around_room:
                                            var room = element as Autodesk.Revit.DB.Architecture.Room;
                                            if (room == null)
                                                break;

                                            // Boundary segments are taken at the location the
                                            // document's area and volume settings use for rooms,
                                            // so wall lengths follow the room's computed boundary.
                                            var areaVolSettings = AreaVolumeSettings.GetAreaVolumeSettings(element.Document);
                                            var sebo = new SpatialElementBoundaryOptions();
                                            sebo.SpatialElementBoundaryLocation = areaVolSettings.GetSpatialElementBoundaryLocation(SpatialElementType.Room);
                                            var boundarySegmentsCollection = room.GetBoundarySegments(sebo);
                                            if (boundarySegmentsCollection != null && boundarySegmentsCollection.Count > 0)
                                            {
                                                foreach (var boundarySegments in boundarySegmentsCollection)
                                                {
                                                    if (boundarySegments != null && boundarySegments.Count > 0)
                                                    {
                                                        foreach (var boundarySegment in boundarySegments)
                                                        {
                                                            // Only segments bounded by walls produce components.
                                                            // Segments from other bounding elements are skipped.
                                                            var externalIsoElement2 = document.GetElement(boundarySegment.ElementId);
                                                            if (externalIsoElement2 is Wall)
                                                            {
                                                                // Create unique external id for this element
                                                                string externalId2 = $"{externalId}_{boundarySegment.ElementId.IntegerValue}";

                                                                // Find number
                                                                string externalws = "";
                                                                // The number comes from the room's "Wall Finish
                                                                // Code". When that is empty, the code configured on
                                                                // the adjacent-element option is used.
                                                                externalws = RevitUtilities.GetParameterValue(room, "Wall Finish Code");
                                                                if (string.IsNullOrEmpty(externalws))
                                                                    externalws = adjacentElement.Code;

                                                                // Find pre-existing, or create new, component
                                                                ComponentElement adjcomponent = null;
                                                                // The key is the room id and wall id joined by an
                                                                // underscore, so room 1001 bounded by wall 2002
                                                                // gives "1001_2002". A missing component is created
                                                                // under the room's parent chain and tagged with that
                                                                // key.
                                                                ComponentSearchResult componentSearchResult2 = _repository.FindComponentByExternalId(dataSource, externalId2, _sigmaFile);
                                                                if (componentSearchResult2.Component != null)
                                                                    adjcomponent = componentSearchResult2.Component;
                                                                else
                                                                {
                                                                    ComponentElement parentComponent2 = FindOrCreateParentComponent(document,
                                                                        room, dataSource, externalws, false, result);

                                                                    adjcomponent = _repository.CreateComponent(parentComponent2);
                                                                    adjcomponent.SetQuantity(0);
                                                                    if (!isLibrary)
                                                                    {
                                                                        adjcomponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, externalId2));
                                                                    }
                                                                }

                                                                // Remove this component from the list of components that should be deleted
                                                                // because we updated this one
                                                                if (result.ExternalIdListOfDeletedComponents.ContainsKey(externalId2))
                                                                {
                                                                    // An id still on the delete list means this wall
                                                                    // component has not been touched yet in this export.
                                                                    // It is struck off and its quantity reset, so
                                                                    // lengths from earlier exports are not carried over.
                                                                    // Later segments of the same wall in this run skip
                                                                    // the reset and add to the total.
                                                                    RemoveExternalIdsForElement(result, document, externalIsoElement2, externalId2);
                                                                    adjcomponent.SetQuantity(0);
                                                                }

                                                                // Update some fields
                                                                adjcomponent.Number.Value = externalws;
                                                                adjcomponent.Category = RevitUtilities.GetParameterValueFromElementOrType(externalIsoElement2, _config.CategoryParameter);
                                                                adjcomponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(externalIsoElement2, _config.OperationParameter);
                                                                adjcomponent.Name.Value = RevitUtilities.GetElementName(externalIsoElement2, _config.TextFieldParameter);
                                                                adjcomponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(DisplayUnitType.DUT_METERS);
                                                                // Length is added, not set. The curve length in
                                                                // internal feet is converted to metres, so a wall
                                                                // with segments of 3.0 m and 2.0 m ends at 5.0 m.
                                                                adjcomponent.SetQuantity(adjcomponent.Amount + Calculator.ConvertRevitQuantityToRealQuantity(boundarySegment.GetCurve().Length, DisplayUnitType.DUT_METERS));

                                                                // Add custom fields to the component
                                                                SetOrCreateCustomField(_repository, _sigmaFile, adjcomponent, "Revit_Room", "Room", room);
                                                                // Room and level names are stored through the
                                                                // null-checking helper, so a room without a level
                                                                // gets no level field.
                                                                SetOrCreateCustomField(_repository, _sigmaFile, adjcomponent, "Revit_Level", "Level", room.Level);
                                                                var nParam = externalIsoElement2.get_Parameter(BuiltInParameter.ROOM_HEIGHT);
                                                                if (nParam != null)
                                                                    _repository.SetOrCreateCustomField(_sigmaFile, adjcomponent, "Revit_RoomHeight", "Room Height", Calculator.ConvertRevitQuantityToRealQuantity(nParam.AsDouble(), Autodesk.Revit.DB.DisplayUnitType.DUT_METERS).ToString());
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case (int)ExportAdjacentElements.Room_floor_area:
                                            var room2 = element as Autodesk.Revit.DB.Architecture.Room;
                                            if (room2 == null)
                                                break;

                                            // Create unique external id for this element
                                            string externalId3 = $"Floor_{externalId}";

                                            // Find number
                                            string externalws2 = "";
                                            // The floor finish code works like the wall one: the
                                            // room's "Floor Finish Code" first, then the option's
                                            // code.
                                            externalws2 = RevitUtilities.GetParameterValue(room2, "Floor Finish Code");
                                            if (string.IsNullOrEmpty(externalws2))
                                                externalws2 = adjacentElement.Code;

                                            // Find pre-existing, or create new, component
                                            ComponentElement adjcomponent2 = null;
                                            // The floor component key is "Floor_" plus the room
                                            // id, giving one floor component per room.
                                            ComponentSearchResult componentSearchResult3 = _repository.FindComponentByExternalId(dataSource, externalId3, _sigmaFile);
                                            if (componentSearchResult3.Component != null)
                                                adjcomponent2 = componentSearchResult3.Component;
                                            else
                                            {
                                                ComponentElement parentComponent3 = FindOrCreateParentComponent(document,
                                                    room2, dataSource, externalws2, false, result);

                                                adjcomponent2 = _repository.CreateComponent(parentComponent3);
                                                adjcomponent2.SetQuantity(0);
                                                if (!isLibrary)
                                                {
                                                    adjcomponent2.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, externalId3));
                                                }
                                            }

                                            // Remove this component from the list of components that should be deleted because we updated this one
                                            if (result.ExternalIdListOfDeletedComponents.ContainsKey(externalId3))
                                            {
                                                // The first touch in this run strikes the floor key
                                                // and the room's cost breakdown ids off the delete
                                                // list. The quantity is then set outright below.
                                                RemoveExternalIdsForElement(result, document, room2, externalId3);
                                                adjcomponent2.SetQuantity(0);
                                            }

                                            // Update some fields
                                            adjcomponent2.Number.Value = externalws2;
                                            adjcomponent2.Category = RevitUtilities.GetParameterValueFromElementOrType(room2, _config.CategoryParameter);
                                            adjcomponent2.Operation = RevitUtilities.GetParameterValueFromElementOrType(room2, _config.OperationParameter);
                                            adjcomponent2.Name.Value = string.Format("{0} (Floor)", RevitUtilities.GetElementName(room2, _config.TextFieldParameter));
                                            adjcomponent2.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(DisplayUnitType.DUT_SQUARE_METERS);
                                            // The quantity is the room area converted from
                                            // internal square feet to square metres, replacing any
                                            // previous value.
                                            adjcomponent2.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(room2.Area, DisplayUnitType.DUT_SQUARE_METERS));

                                            // Add custom fields to the component
                                            SetOrCreateCustomField(_repository, _sigmaFile, adjcomponent2, "Revit_Room", "Room", room2);
                                            SetOrCreateCustomField(_repository, _sigmaFile, adjcomponent2, "Revit_Level", "Level", room2.Level);
                                            var nParam2 = room2.get_Parameter(BuiltInParameter.ROOM_HEIGHT);
                                            if (nParam2 != null)
                                                _repository.SetOrCreateCustomField(_sigmaFile, adjcomponent2, "Revit_RoomHeight", "Room Height", Calculator.ConvertRevitQuantityToRealQuantity(nParam2.AsDouble(), Autodesk.Revit.DB.DisplayUnitType.DUT_METERS).ToString());
                                            break;
                                    }
                                }
                            }
                        }
                        // Strikes this element's id and its cost breakdown ids off the delete
                        // list, whether or not the component was added. This is skipped for
                        // libraries and for fresh exports.
                        if (!isLibrary && !freshExport)
                            RemoveExternalIdsForElement(result, document, element, externalId);
                    }


                }

                // The recalculate flag and its Specified companion are both set, so the flag is
                // written with the saved file.
                _sigmaFile.Recalculate = true;
                _sigmaFile.RecalculateSpecified = true;

                // SortBy is copied onto the shared repository just before Save.
                _repository.SortBy = _config.SortBy;
                _repository.Save(dataProvider, _sigmaFile);
            }
            finally
            {
                // Writers are closed even when the export throws, so partial logs are flushed and
                // the files are released.
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
                if (writerDetailed != null)
                {
                    writerDetailed.Close();
                    writerDetailed.Dispose();
                }
                if (writerNonExported != null)
                {
                    writerNonExported.Close();
                    writerNonExported.Dispose();
                }
                if (writerDetailedNonExported != null)
                {
                    writerDetailedNonExported.Close();
                    writerDetailedNonExported.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Strikes from the delete list the ids this element accounts for: the id of each cost
        /// breakdown level it maps to, as computed by GetElementInfoFromRevitParameter, and the
        /// given external id. Keys that are not present are ignored.
        /// </summary>
        private void RemoveExternalIdsForElement(ExportResult result, Document document, Element element, string externalId)
        {
            foreach (var configParameter in _config.CostBreakdownStructure)
            {
                var info = GetElementInfoFromRevitParameter(document, element, configParameter);
                if (info != null && result.ExternalIdListOfDeletedComponents.ContainsKey(info.Id.ToString()))
                    result.ExternalIdListOfDeletedComponents.Remove(info.Id.ToString());
            }
            if (result.ExternalIdListOfDeletedComponents.ContainsKey(externalId))
                result.ExternalIdListOfDeletedComponents.Remove(externalId);
        }

        /// <summary>
        /// Stores element.Name in the custom field, creating the definition when needed. A null
        /// element, such as an unset level or phase looked up by id, writes nothing.
        /// </summary>
        public void SetOrCreateCustomField(SigmaFileRepository repository, SigmaFile file, ComponentElement component, string customFieldId, string customFieldName, Element element)
        {
            if (element != null)
                repository.SetOrCreateCustomField(file, component, customFieldId, customFieldName, element.Name);
        }

        /// <summary>
        /// Looks up a parameter by name on the element's own parameters first, then on its type or
        /// family symbol. Returns null when neither has it.
        /// </summary>
        private Parameter GetParameter(Element element, ParameterSet elementParamenters, string mapping)
        {
            Parameter param = null;

            param = RevitUtilities.GetParameterByName(elementParamenters, mapping);

            if (param == null)
                param = RevitUtilities.GetParameterFromObjectTypeOrFamilySymbol(element, mapping);

            return param;
        }

        /// <summary>
        /// Fills the component's custom fields from exportMappings, which is refreshed for this
        /// element first. Each mapping value is tried as a parameter name, then as a quoted
        /// constant, then against the special names. One value can match more than one of these.
        /// </summary>
        private void SetComponentCustomFields(Element element, ComponentElement component)
        {
            SetExportMappings(element);
            ParameterSet elementParamenters = element.Parameters;

            bool familyWasAdded = false;
          
            foreach (var mapping in exportMappings)
            {
                Parameter param = GetParameter(element, elementParamenters, mapping.Value);
                if (param != null)
                {
                    // The definition id comes from the parameter's own name with spaces turned
                    // into underscores, so "Fire Rating" gives "Revit_Fire_Rating". The display
                    // name comes from the mapping key.
                    var definitionId = $"Revit_{param.Definition.Name.Replace(" ", "_")}";
                    var customFieldUnit = "";
                    // Number parameters get their unit in the display name. Key "Width" with a
                    // unit translated to "mm" gives "Width(mm)".
                    if (param.StorageType == StorageType.Double)
                    {
                        customFieldUnit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(param));
                        if (_config.UnitTranslations.ContainsKey(customFieldUnit))
                            customFieldUnit = _config.UnitTranslations[customFieldUnit];
                        customFieldUnit = $"({customFieldUnit})";
                    }
                    var cfName = mapping.Key + (customFieldUnit != string.Empty ? customFieldUnit : "");
                    var value = GetParameterValue(element, param);
                    CustomFieldDefinition cfd = _repository.GetCustomFieldDefinition(_sigmaFile, definitionId);
                    // An empty value is written only when the definition already exists, so no
                    // definition is created for a parameter that is empty on every element.
                    if (cfd != null || !string.IsNullOrEmpty(value))
                    {
                        // Remembers that Revit_Family came from a real parameter, so the Family
                        // case below does not overwrite it with the instance name.
                        if (string.Compare(definitionId, "Revit_Family", StringComparison.InvariantCultureIgnoreCase) == 0)
                            familyWasAdded = true;

                        if (cfd == null)
                            cfd = _repository.CreateCustomFieldDefinition(_sigmaFile, definitionId);
                        cfd.DisplayName = cfName;

                        _repository.SetCustomFieldValue(component, definitionId, value);
                    }

                }

                
                // Custom field with a string constant value
                if (mapping.Value.StartsWith("\"") && mapping.Value.EndsWith("\""))
                {
                    // Quoted mapping values are constants. The outer quotes are dropped, so a
                    // value of "Concrete" in quotes writes Concrete to Revit_ plus the key with
                    // spaces as underscores.
                    var v = mapping.Value.Trim().Substring(1, mapping.Value.Trim().Length - 2);
                           
                    _repository.SetOrCreateCustomField(_sigmaFile, component, $"Revit_{mapping.Key.Replace(" ", "_")}", mapping.Key, v);                 
                    
                }

                // Add special fields
                if (mapping.Value.ToUpper().Equals("ID"))
                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_ElementID", mapping.Key, element.Id.IntegerValue.ToString());
                // Level, ObjectType and the phases resolve an id to an element and store its name.
                // An invalid id makes GetElement return null, and nothing is written.
                if (mapping.Value.Equals("Level"))
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_Level", mapping.Key, element.Document.GetElement(element.LevelId));
                if (mapping.Value.Equals("ObjectType"))
                {
                    var objectType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_ObjectType", mapping.Key, objectType);
                }
                if (mapping.Value.Equals("PhaseCreated"))
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_PhaseCreated", mapping.Key, element.Document.GetElement(element.CreatedPhaseId));
                if (mapping.Value.Equals("PhaseDemolished"))
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_PhaseDemolished", mapping.Key, element.Document.GetElement(element.DemolishedPhaseId));
                // Category and Direction are written only when available. Elements without a
                // category, or whose direction is Undefined, get no field.
                if (element.Category != null && mapping.Value.Equals("Category"))
                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Category", mapping.Key, element.Category.Name);
                if (mapping.Value.Equals("Direction"))
                {
                    RevitUtilities.ElementDirection direction = RevitUtilities.GetDirectionForElement(element.Document, element);
                    if (direction != RevitUtilities.ElementDirection.Undefined)
                        _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Direction", mapping.Key, direction.ToString());
                }

                // Add special family instance fields                
                if (familyInstanceParameters.Contains(mapping.Value))
                {
                    // Family and room fields are read from FamilyInstance properties. Other
                    // element kinds skip this block.
                    FamilyInstance familyInstance = element as FamilyInstance;
                    if (familyInstance != null)
                    {
                        if (mapping.Value.Equals("Family"))
                        {
                            // The instance's Name is used for Revit_Family only when no Family
                            // parameter value was written earlier in this loop.
                            if (!familyWasAdded)
                                _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Family", mapping.Key, familyInstance.Name);
                        }

                        if (mapping.Value.Equals("Room"))
                        {
                            try
                            {
                                if (familyInstance.Room != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Room", mapping.Key, familyInstance.Room.Name);

                                var r = element as Autodesk.Revit.DB.Architecture.Room;
                                if (r != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Room", "Revit_Room", r.Name);
                            }
                            catch { } // Workaround for Revit bug. Room is listed but actually doesn't exist
                        }

                        if (mapping.Value.Equals("FromRoom"))
                        {
                            try
                            {
                                if (familyInstance.FromRoom != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_FromRoom", mapping.Key, familyInstance.FromRoom.Name);
                            }
                            catch {  } // Workaround for Revit bug. Room is listed but actually doesn't exist
                        }

                        if (mapping.Value.Equals("ToRoom"))
                        {
                            try
                            {
                                if (familyInstance.ToRoom != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_ToRoom", mapping.Key, familyInstance.ToRoom.Name);
                            }
                            catch { } // Workaround for Revit bug. Room is listed but actually doesn't exist
                        }
                    }
                }
            }
        }

        // Used for handling exported parameters which will not be inherited if the elements are consolidated.
        private void UpdateCustomFields(Element element, ComponentElement existingComponent)
        {
            // Runs for an element folded into an existing component. Id values are appended as a
            // list. Any other field whose value differs from this element's is blanked and its
            // mapping dropped, and with ExportAllParameters the next SetExportMappings call adds
            // that mapping back.
            SetExportMappings(element);
            ParameterSet parameterSet = element.Parameters;

            // Cached removal list of mappings to remove from configuration mappings.
            var mappingsToRemove = new List<string>();

            foreach (var mapping in exportMappings)
            {
                string value = null;
                
                // Add special field
                if (mapping.Value.ToUpper() == "ID")
                {
                    // Each element of a consolidated component appends its id, so "101" followed
                    // by element 102 gives "101, 102".
                    value = element.Id.IntegerValue.ToString();

                    // Id is never consolidated, hence none of the export id will evaluate null and need to be removed on every processed object.

                    // Append the id for each iteration of the tally, because external data doesn't handle consolidated ids. i.e. it doesn't append a comma where
                    // an Id value already exists.
                    var cfv = existingComponent.CustomFieldValues.Find(
                        delegate(CustomFieldValue cfva) { return cfva.DefinitionId == "Revit_ElementID"; });
                    cfv.Value += string.Format($", {value}");
                }
                else
                {
                    // Non-id mappings compare against the field whose id is "Revit_" plus the raw
                    // mapping key.
                    Parameter param = GetParameter(element, parameterSet, mapping.Value);
                    if (param != null)
                        value = GetParameterValue(element, param);

                    CustomFieldValue customFieldValue = existingComponent.CustomFieldValues.Find(
                        delegate(CustomFieldValue cfv) { return cfv.DefinitionId == $"Revit_{mapping.Key}"; });

                    // Update should clear the cell value if different to the original
                    if (customFieldValue != null && !string.IsNullOrEmpty(value) && string.Compare(value, customFieldValue.Value) != 0)
                    {
                        customFieldValue.Value = string.Empty;

                        // Clear the mapping for any difference, because the export mapping handler that occurs before this 
                        // method, will repopulate (Family / ObjectType / etc. ) values on the item being processed. If 
                        // the parameter value is different the lower processing must take precedent and remove earlier mapping_values.
                        mappingsToRemove.Add(mapping.Key);
                    }
                }
            }

            // Undertake clearing of the mappings, because you can't modify the exportMappings list, while enumerating it.
            foreach (var item in mappingsToRemove)
                exportMappings.Remove(item);
        }

        /// <summary>
        /// Produces the text used for custom fields and grouping names. Doubles are converted from
        /// internal units to the parameter's display unit, formatted invariantly, parsed back and
        /// rounded to 2 decimals, so 3.14159 becomes 3.14. The final ToString uses the current
        /// culture. Other storage types go through RevitUtilities.GetParameterValue.
        /// </summary>
        private static string GetParameterValue(Element element, Parameter parameter)
        {
            string value = "";
            if (parameter.StorageType == StorageType.Double)
            {

                value = Calculator.ConvertRevitQuantityToRealQuantity(
                   parameter.AsDouble(),
                   RevitUtilities.GetDisplayUnitTypeForParameter(parameter)
               ).ToString(CultureInfo.InvariantCulture);

                double d;
                if (double.TryParse(value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    value = Math.Round(d, 2).ToString();

            }
            else
            {
                value = RevitUtilities.GetParameterValue(parameter);  
            }

            return value;
        }

        /// <summary>
        /// Refreshes exportMappings for an element. With ExportAllParameters the dictionary only
        /// grows: each element adds its own parameter names plus the standard, family-instance and
        /// project names, and existing keys are left alone. Otherwise the configuration's
        /// dictionary is assigned.
        /// </summary>
        private void SetExportMappings(Element element)
        {
            if (_config.ExportAllParameters)
            {

                foreach (Parameter parameter in element.Parameters) // Exporting what Autodesk called Family & Type Parameters in revit properties Window
                {

                    // ElementId and Yes/No parameters are left out. A name such as "Fire Rating"
                    // is added under the key "Fire_Rating", with the original name as the value.
                    if (parameter.Definition != null && parameter.StorageType != StorageType.ElementId && parameter.Definition.ParameterType != ParameterType.YesNo)

                        if (!exportMappings.ContainsKey(parameter.Definition.Name.Replace(" ", "_")))                            
                            exportMappings.Add(parameter.Definition.Name.Replace(" ", "_"), parameter.Definition.Name);                      

                }
                
                foreach (var param in standardParameters)
                {
                    if (!exportMappings.ContainsKey(param))
                        exportMappings.Add(param, param);

                }
                

                foreach (var param in familyInstanceParameters)
                {
                    if (!exportMappings.ContainsKey(param))
                        exportMappings.Add(param, param);

                }

                // Relies on projectParameters, which is set at the start of Export.
                foreach (var param in projectParameters)
                {

                    if (!exportMappings.ContainsKey(param))
                        exportMappings.Add(param, param);

                }
            }
            else
            {
                // Assigns the dictionary itself rather than a copy, so removals in
                // UpdateCustomFields change the configuration's mappings.
                if (_config.CustomFieldMappings != null)    // Exporting parameters as selected in the config window
                    exportMappings = _config.CustomFieldMappings;
            }
        }

        // This method finds or creates the appropriate nested component for the given element
        // by following the order of parameters specified in the CostBreakdownStructure list.
        private ComponentElement FindOrCreateParentComponent(Document document,
            Element element, ExternalDataSource dataSource, string numberOfComponent,
            bool buildLibrary, ExportResult exportResult)
        {
            // The root-most component to which we will attach a child (or grandchild)
            ComponentElement component = _sigmaFile.RootComponent;

            // Walks the cost breakdown levels in order, descending one component per level from
            // the root. Levels that yield no info are skipped. configParameter ends as the last
            // level, which decides the room handling after the loop.
            GroupByParameter configParameter = null;
            // For each parameter...
            for (int i = 0; i < _config.CostBreakdownStructure.Count; i++)
            {
                configParameter = _config.CostBreakdownStructure[i];

                // Find the corresponding parameter on the Revit element, via the CostBreakdownStructure settings
                var info = GetElementInfoFromRevitParameter(document, element, configParameter);
                if (info == null)
                {
                    continue;
                }

                // Create or find the child component, and move the given component inside it
                ComponentSearchResult componentSearchResult = null;
                // Number-based levels group by the component's cost number rather than by an
                // element parameter. The placeholder info from GetElementInfoFromRevitParameter is
                // filled in here.
                if (configParameter.ParameterType == GroupByParameterType.ContainsNumber
                    || configParameter.ParameterType == GroupByParameterType.RegEx
                    || configParameter.ParameterType == GroupByParameterType.RegExAdv)
                {
                    componentSearchResult = new ComponentSearchResult();
                    componentSearchResult.Component = null;
                    componentSearchResult.ParentComponent = component;

                    // Without a cost number, the element goes to a shared bucket such as "No
                    // number". The bucket is found or created directly under the current
                    // component.
                    if (string.IsNullOrEmpty(numberOfComponent))
                    {
                        // No cost reference number was found on the object - so map to generic bucket
                        info.Value = $"No {(string.IsNullOrEmpty(_config.ObjectTypeCostReferenceParameter.ToString()) ? "number" : _config.ObjectTypeCostReferenceParameter.ToString())}";
                        info.Id = 0;
                        componentSearchResult.Component = _repository.FindOrCreateComponent(info.Value, component);
                    }
                    else
                    {
                        if (configParameter.ParameterType == GroupByParameterType.RegEx)
                        {
                            // A RegEx value holds two parts separated by ";": pattern, then
                            // template, each with its first and last character stripped. Pattern
                            // ^(\d\d) on number 2130 with template "Section $1" matches "21" in
                            // groups 0 and 1, giving "Section 21".
                            string[] s = configParameter.Value.Split(';');
                            if (s.Length == 2)
                            {
                                string regEx = s[0].Substring(1, s[0].Length - 2);
                                string val = s[1].Substring(1, s[1].Length - 2);

                                Regex rx = new Regex(regEx);
                                Match matches = rx.Match(numberOfComponent);
                                for (int groupCounter = 0; groupCounter < matches.Groups.Count; groupCounter++)
                                {
                                    string groupName = rx.GroupNameFromNumber(groupCounter);
                                    // Replaces "$" plus the group name for each group in number
                                    // order, group 0 first, so $0 gives the whole match. A failed
                                    // match leaves empty group values.
                                    val = val.Replace("$" + groupName, matches.Groups[groupCounter].Value);
                                }
                                info.Value = val;
                            }
                            info.Id = 0;
                            // Searches the whole subtree below the current component for a child
                            // whose number or name equals the result, ignoring case.
                            RecursivelyFindComponentByNumberOrText(component, info.Value, true, ref componentSearchResult.Component);
                        }
                        else if (configParameter.ParameterType == GroupByParameterType.RegExAdv)
                        {
                            // RegExAdv has three parts: a parameter name, a pattern and a
                            // template. The regex runs on that parameter's value instead of on the
                            // cost number.
                            string[] s = configParameter.Value.Split(';');
                            if (s.Length == 3)
                            {
                                string regEx = s[1].Substring(1, s[1].Length - 2);
                                string val = s[2].Substring(1, s[2].Length - 2);

                                GroupByParameter advConfigParameter = new GroupByParameter(GroupByParameterType.NamedParameter);
                                advConfigParameter.Value = s[0];
                                numberOfComponent = GetElementInfoFromRevitParameter(document, element, advConfigParameter).Value;

                                Regex rx = new Regex(regEx);
                                Match matches = rx.Match(numberOfComponent);
                                for (int groupCounter = 0; groupCounter < matches.Groups.Count; groupCounter++)
                                {
                                    string groupName = rx.GroupNameFromNumber(groupCounter);
                                    val = val.Replace("$" + groupName, matches.Groups[groupCounter].Value);
                                }
                                info.Value = val;
                            }
                            info.Id = 0;
                            RecursivelyFindComponentByNumberOrText(component, info.Value, true, ref componentSearchResult.Component);
                        }
                        else
                        {
                            // Get value found on element, for assignment to the our component
                            info.Value = numberOfComponent;
                            info.Id = 0;

                            // Check existing children on the current component for an item where
                            // the name could be embedded within the number (handling all substring cases)
                            string numberOrText = info.Value.ToLower();
                            // ContainsNumber: a direct child matches when the number contains the
                            // child's number or equals its name, ignoring case. Number "21.10.05"
                            // matches a child numbered "21.10". Only one level below is searched.
                            if (component.Components != null)
                            {
                                foreach (var comp in component.Components)
                                {
                                    if (   (!string.IsNullOrEmpty(comp.Number.Value) && numberOrText.Contains(comp.Number.Value.ToLower()))
                                       || string.Compare(numberOrText, comp.Name.Value, StringComparison.InvariantCultureIgnoreCase) == 0)  
                                    { 
                                        // Already exists, we retrieve the existing component
                                        componentSearchResult.Component = comp;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (configParameter.ParameterType == GroupByParameterType.FixedText)
                {
                    // Add a fixed text component
                    componentSearchResult = new ComponentSearchResult();
                    // FixedText levels find or create a component named by the configured value as
                    // stored, under the current component.
                    componentSearchResult.Component = _repository.FindOrCreateComponent(configParameter.Value, component);
                    componentSearchResult.ParentComponent = component;
                }
                else
                {
                    // Libraries match by name only. Models first match by this level's external id
                    // (info.Id) below the current component, then fall back to a recursive name
                    // search.
                    if (buildLibrary) // Needs to not exit when Library is being built and CC Component does not exits
                    {
                        // A null search result is replaced by an empty one, so the check below
                        // sees a null Component and creates the level.
                        componentSearchResult = _repository.FindComponentByNameRecusively(component, info.Value) ?? new ComponentSearchResult();
                    }
                    else
                    {
                        componentSearchResult = _repository.FindComponentByExternalId(dataSource.Id, info.Id.ToString(), component);
                        if (componentSearchResult.Component == null)
                        {
                            componentSearchResult = _repository.FindComponentByNameRecusively(component, info.Value) ?? new ComponentSearchResult();
                        }
                    }
                }

                // If a component was not found, and one must be created, create it and move it inside.
                // Determine if component already exists
                
                if (componentSearchResult.Component == null)
                {
                    // Create an intermediate generic component to include this level within the sigma file structure
                    component = _repository.CreateComponent(component);
                    // New level components are named by the grouping text and act as a single
                    // "sum" item with quantity 1.
                    component.Name.Value = info.Value;

                    // Always reset the sum value, because we don't really know what type of quantity variables lie beneath it.
                    component.Unit = "sum";
                    component.SetQuantity(1);

                    if (!buildLibrary)
                    {
                        // Only parameter-based levels carry an external id. A Level grouping, for
                        // example, stores the level's element id, so the next export finds the
                        // component by id before falling back to its name.
                        if (configParameter.ParameterType != GroupByParameterType.FixedText
                            && configParameter.ParameterType != GroupByParameterType.ContainsNumber
                            && configParameter.ParameterType != GroupByParameterType.RegEx
                            && configParameter.ParameterType != GroupByParameterType.RegExAdv
                            && !buildLibrary)
                            component.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, info.Id.ToString()));
                    }
                }
                else
                {
                    // Existed
                    component = componentSearchResult.Component;
                }
            }


            // Special treatment for rooms
            if (element is Autodesk.Revit.DB.Architecture.Room && (configParameter == null || (configParameter.ParameterType != GroupByParameterType.ContainsNumber
                      && configParameter.ParameterType != GroupByParameterType.FixedText && configParameter.ParameterType != GroupByParameterType.RegEx && !(configParameter.ParameterType == GroupByParameterType.RegExAdv))))
            {
               
                // Rooms grouped only by parameter-based levels, or by none, get their own "sum"
                // component keyed "Room_" plus the room id. The room's own component, its walls
                // and its floor all nest under it.
                string elementIdString = string.Format($"Room_{element.Id.IntegerValue}");
                ComponentSearchResult componentSearchResult = _repository.FindComponentByExternalId(dataSource, elementIdString, _sigmaFile);
                if (componentSearchResult.Component != null)
                {
                    // Reusing this component strikes the room key and the room's cost breakdown
                    // ids off the delete list.
                    RemoveExternalIdsForElement(exportResult, document, element, elementIdString);
                    component = componentSearchResult.Component;
                }
                else
                {
                    component = _repository.CreateComponent(component);
                    component.Name.Value = element.Name;

                    // Always reset the sum value, because we don't really know what type of quantity variables lie beneath it.
                    component.Unit = "sum";
                    component.SetQuantity(1);

                    if (!buildLibrary)
                    {
                        component.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, elementIdString));
                    }
                }
            }

            return component;
        }

        /// <summary>
        /// Checks all direct children first, then recurses into each child. A match ends the scan
        /// of that level. matchWholeText chooses between equality on number or name and the
        /// contains-number test used for ContainsNumber.
        /// </summary>
        private void RecursivelyFindComponentByNumberOrText(ComponentElement parentComponent, string searchFor, bool matchWholeText, ref ComponentElement foundComponent)
        {
            // Leaves foundComponent untouched when there is nothing to search, so callers start it
            // at null.
            if (parentComponent == null || parentComponent.Components == null)
                return;

            foreach (var comp in parentComponent.Components)
            {
                if (matchWholeText)
                {
                    if (string.Compare(comp.Number.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) == 0
                        || string.Compare(comp.Name.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        foundComponent = comp;
                        return;
                    }
                }
                else
                {
                    string numberOrText = searchFor.ToLower();
                    if ((!string.IsNullOrEmpty(comp.Number.Value) && numberOrText.Contains(comp.Number.Value.ToLower()))
                        || string.Compare(numberOrText, comp.Name.Value, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        foundComponent = comp;
                        return;
                    }
                }                
            }
            foreach (var comp in parentComponent.Components)
                RecursivelyFindComponentByNumberOrText(comp, searchFor, matchWholeText, ref foundComponent);
        }

        /// <summary>
        /// Collects every external id of the given data source in the subtree, each with its
        /// component's name. An id seen twice keeps the first component found.
        /// </summary>
        private static void FillListOfExternalIds(Dictionary<string, ExportResult.DeletedComponent> listOfExternalIds, string dataSourceId, ComponentElement sourceComponent)
        {
            foreach (ExternalDataElementItem externalDataContainer in sourceComponent.ExternalData)
            {
                if (externalDataContainer.DataSourceId == dataSourceId && !listOfExternalIds.ContainsKey(externalDataContainer.ExternalId))
                    listOfExternalIds.Add(externalDataContainer.ExternalId, new ExportResult.DeletedComponent(externalDataContainer.DataSourceId,
                        externalDataContainer.ExternalId, sourceComponent.Name.Value));
            }
            foreach (ComponentElement subComponent in sourceComponent.Components)
            {
                FillListOfExternalIds(listOfExternalIds, dataSourceId, subComponent);
            }
        }

        /// <summary>
        /// Maps a grouping level to an (id, text) pair for an element. Element-backed values use
        /// the element's integer id and name. Missing values become placeholders such as "(No
        /// Level)" with the text's hash as id. Undefined gives null, so the level is skipped.
        /// Number-based types give (0, null) for the caller to fill.
        /// </summary>
        private RevitElementInfo GetElementInfoFromRevitParameter(Document document, Element element, GroupByParameter configParameter)
        {
            
            switch (configParameter.ParameterType)
            {             
                case GroupByParameterType.Undefined:
                    return null;
                case GroupByParameterType.Level:
                    // Stairs take their level from the "Base Level" parameter. Other elements use
                    // LevelId, where an id of -1 means no level.
                    if (string.Compare(element.Category.Name, "Stairs", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        Parameter stairsBaseLevelParam = RevitUtilities.GetParameterByName(element, "Base Level");
                        if (stairsBaseLevelParam == null)
                        {
                            var s = "(No Level)";
                            return new RevitElementInfo(s.GetHashCode(), s);
                        }
                        ElementId levelId = stairsBaseLevelParam.AsElementId();
                        Level level = document.GetElement(levelId) as Level;
                        if (level == null)
                        {
                            var s = "(No Level)";
                            return new RevitElementInfo(s.GetHashCode(), s);
                        }
                        return new RevitElementInfo(level.Id.IntegerValue, level.Name);
                    }
                    else
                    {
                        if (element.LevelId == null || element.LevelId.IntegerValue == -1)
                        {
                            var s = "(No Level)";
                            return new RevitElementInfo(s.GetHashCode(), s);
                        }
                        return new RevitElementInfo(element.LevelId.IntegerValue, element.Document.GetElement(element.LevelId).Name);
                    }
                case GroupByParameterType.Category:
                    if (element.Category == null)
                    {
                        var s = "(No Category)";
                        return new RevitElementInfo(s.GetHashCode(), s);
                    }
                    return new RevitElementInfo(element.Category.Id.IntegerValue, element.Category.Name);
                case GroupByParameterType.Group:
                    if (element.GroupId == null || element.GroupId.IntegerValue == -1)
                    {
                        var s = "(No Group)";
                        return new RevitElementInfo(s.GetHashCode(), s);
                    }
                    return new RevitElementInfo(element.GroupId.IntegerValue, element.Document.GetElement(element.GroupId).Name);
                case GroupByParameterType.ObjectType:
                    var objectType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                    if (objectType == null)
                    {
                        var s = "(No ObjectType)";
                        return new RevitElementInfo(s.GetHashCode(), s);
                    }
                    return new RevitElementInfo(objectType.Id.IntegerValue, objectType.Name);
                case GroupByParameterType.PhaseCreated:
                    if (element.CreatedPhaseId == null || element.CreatedPhaseId == ElementId.InvalidElementId)
                    {
                        var s = "(No PhaseCreated)";
                        return new RevitElementInfo(s.GetHashCode(), s);
                    }
                    return new RevitElementInfo(element.CreatedPhaseId.IntegerValue, element.Document.GetElement(element.CreatedPhaseId).Name);
                case GroupByParameterType.PhaseDemolished:
                    if (element.DemolishedPhaseId == null || element.DemolishedPhaseId == ElementId.InvalidElementId)
                    {
                        var s = "(No PhaseDemolished)";
                        return new RevitElementInfo(s.GetHashCode(), s);
                    }
                    return new RevitElementInfo(element.DemolishedPhaseId.IntegerValue, element.Document.GetElement(element.DemolishedPhaseId).Name);
                case GroupByParameterType.Family:
                    FamilyInstance familyInstance = element as FamilyInstance;
                    if (familyInstance == null || familyInstance.Symbol == null || familyInstance.Symbol.Family == null)
                    {
                        var s = "(No Family)";
                        return new RevitElementInfo(s.GetHashCode(), s);
                    }
                    return new RevitElementInfo(familyInstance.Symbol.Family.Id.IntegerValue, familyInstance.Symbol.Family.Name);
                // Looks on the element first, then on its type. Number values get their unit
                // appended, so 2.75 with a translated unit "m" gives "2.75 m". The text's hash
                // becomes the id.
                case GroupByParameterType.NamedParameter:
                    string paramName = configParameter.Value;
                    Parameter param = RevitUtilities.GetParameterByName(element.Parameters, paramName);
                    if (param == null)
                    {
                        var objType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                        if (objType == null)
                        {
                            var s = $"(No {paramName})";
                            return new RevitElementInfo(s.GetHashCode(), s);
                        }
                        param = RevitUtilities.GetParameterByName(objType.Parameters, paramName);
                        if (param == null)
                        {
                            var s = $"(No {paramName})";
                            return new RevitElementInfo(s.GetHashCode(), s);
                        }
                    }
                    var value = GetParameterValue(element, param);
                    if (param.StorageType == StorageType.Double)
                    {
                        var unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(param));

                        if (_config.UnitTranslations.ContainsKey(unit))
                            unit = _config.UnitTranslations[unit];

                        value = $"{value} {unit}";
                    }
                    if (string.IsNullOrEmpty(value))
                        value = $"(No {paramName})";
                    return new RevitElementInfo(value.GetHashCode(), value);
                case GroupByParameterType.FixedText:
                    // Strips one leading and one trailing quote, then trims, so a value of "
                    // Ground " in quotes gives "Ground".
                    string paramVal = configParameter.Value.Trim();
                    if (paramVal.StartsWith("\""))
                        paramVal = paramVal.Substring(1, paramVal.Length - 1);
                    if (paramVal.EndsWith("\""))
                        paramVal = paramVal.Substring(0, paramVal.Length - 1);
                    paramVal = paramVal.Trim();
                    return new RevitElementInfo(paramVal.GetHashCode(), paramVal);
                case GroupByParameterType.ContainsNumber:
                case GroupByParameterType.RegEx:
                case GroupByParameterType.RegExAdv:
                    {
                        // Returns placeholder id 0 and null text. FindOrCreateParentComponent then
                        // computes the text from the cost number.
                        return new RevitElementInfo(0, null);
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reloads the file from disk, replacing _sigmaFile, removes each listed component from its
        /// parent, and saves. Components are found by data source id and external id. Because it
        /// reloads, it acts on what Export last saved.
        /// </summary>
        internal void DeleteComponentsFromSigmaFile(Dictionary<string, ExportResult.DeletedComponent> deletedComponents, string sigmaFileName)
        {
            // Load sigma file from disk
            XmlFileDataProvider dataProvider = new XmlFileDataProvider(sigmaFileName);
            _sigmaFile = _repository.Load(dataProvider);

            foreach (var deletedComponent in deletedComponents.Values)
            {
                // Only components that have a parent are removed. Ids that match no component are
                // ignored.
                ComponentSearchResult componentSearchResult = _repository.FindComponentByExternalId(
                    deletedComponent.DataSourceId, deletedComponent.ExternalId, _sigmaFile);
                // May be null if the element did not exist as a component? (projectless import)
                if (componentSearchResult != null && componentSearchResult.ParentComponent != null)
                {
                    // Remove component
                    componentSearchResult.ParentComponent.Components.Remove(componentSearchResult.Component);
                }
            }
            _repository.Save(dataProvider, _sigmaFile);
        }
    }
}
