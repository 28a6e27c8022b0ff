/*
 * Exports elements of the active Revit document into a cost file as a tree of components. Export
 * loads the file or a template, finds or registers the project's external data source, collects
 * non-type elements by category and lets ElementFactory pick which to export; each becomes, joins
 * or updates a component under parents that FindOrCreateParentComponent builds from the cost
 * breakdown structure. Custom fields follow exportMappings, which SetExportMappings refills per
 * element and UpdateCustomFields may prune, so it is state shared by the loop. External ids no
 * element claims again stay in ExportResult, and DeleteComponentsFromSigmaFile removes those
 * components from a saved file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2019.ImportElement;
using AlviRia.Sigma.Model;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2019
{
    /// <summary>
    /// Holds one in-memory file in _sigmaFile plus the mapping dictionary, and Export replaces and
    /// mutates both. A second Export on the same instance starts from whatever exportMappings the
    /// first one left. Without an existing target or template, it also keeps the already mutated
    /// _sigmaFile.
    /// </summary>
    public class SigmaFileExporter
    {
        /// <summary>
        /// Provider type written into every data source this class creates, and the first type
        /// tried when matching an existing one. It is a mutable static, so a change affects all
        /// instances and stops data sources stored under the old value from matching by type.
        /// </summary>
        public static string RevitExternalDataProviderTypeName = "Autodesk Revit";

        SigmaFileRepository _repository;
        /// <summary>
        /// Starts as the repository's default file. Export swaps it for the loaded target or
        /// template file, and DeleteComponentsFromSigmaFile swaps it for the file it is given. Its
        /// FileType later decides library mode for the whole export.
        /// </summary>
        SigmaFile _sigmaFile;
        /// <summary>
        /// Target path for loading, saving and naming the log files. In library mode it is the
        /// configuration's LibraryFileName instead of SigmaFileName.
        /// </summary>
        String _sigmaFileName;
        ExportConfiguration.ExportConfiguration _config;

        //parameters that are in the project
        List<String> projectParameters;

        //standard Revit graph variables that are not of the definition type 
        List<String> familyInstanceParameters = new List<string>() { "Family", "Room", "FromRoom", "ToRoom" };
        /// <summary>
        /// Mapping values that SetComponentCustomFields resolves from Element properties (level,
        /// type, phases, category, direction) rather than by a parameter lookup. They are only
        /// added to exportMappings when ExportAllParameters is set.
        /// </summary>
        List<String> standardParameters = new List<string>()
                                          {
                                              "Level", "ObjectType", "PhaseCreated", "PhaseDemolished", "Category", "Direction"
                                          };
        /// <summary>
        /// Key is the custom field's display key; value is a parameter name or a special token: a
        /// quoted literal, ID, or one of the standard or family-instance names. Outside
        /// all-parameters mode, SetExportMappings points this field at the configuration's own
        /// CustomFieldMappings dictionary, so keys removed here are removed there too. Entries and
        /// removals carry over from one element to the next.
        /// </summary>
        Dictionary<string, string> exportMappings = new Dictionary<string, string>();


        /// <summary>
        /// buildLibrary switches to library mode: the configuration's breakdown structure is set
        /// for a project library, the default file is marked Library and the output path becomes
        /// LibraryFileName. Export reads the mode back from _sigmaFile.FileType, so when it loads
        /// an existing target or template, the loaded file's type decides instead.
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
        /// Writes "name: value" using the element's Name, or "name: null" when the element is
        /// missing. Used for the design option and the looked-up type in the detailed log.
        /// </summary>
        private void WriteElementPropertyName(string name, Element elementProperty, StreamWriter sw)
        {
            if (elementProperty == null)
                sw.WriteLine(string.Format("{0}: null", name));
            else
                sw.WriteLine(string.Format("{0}: {1}", name, elementProperty.Name));
        }

        /// <summary>
        /// Same format for ids, but writes the id's ToString instead of resolving it to an element.
        /// Group, level and phase lines therefore show raw ids, not names.
        /// </summary>
        private void WriteElementPropertyName(string name, ElementId elementProperty, StreamWriter sw)
        {
            if (elementProperty == null)
                sw.WriteLine(string.Format("{0}: null", name));
            else
                sw.WriteLine(string.Format("{0}: {1}", name, elementProperty.ToString()));
        }

        /// <summary>
        /// Writes one tab-separated line per element to log and a titled block with properties and
        /// every parameter to detailedLog. Only log is checked for null; Export opens each summary
        /// log together with its detailed log, so both are present or both are null. Name and
        /// category getters that throw are written as "?" so logging can go on.
        /// </summary>
        private void WriteRevitElement(Element element, StreamWriter log, StreamWriter detailedLog)
        {
            if (log != null)
            {
                detailedLog.WriteLine();

                string elementName = "";
                try
                {
                    elementName = element.Name;
                }
                catch
                {
                    elementName = "?";
                }
                string elementCategory = "";
                try
                {
                    elementCategory = element.Category == null ? "" : element.Category.Name;
                }
                catch
                {
                    elementCategory = "?";
                }
                // Columns match the header written when the log is opened: name, category, .NET
                // type name and integer element id.
                log.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}", elementName, elementCategory, element.GetType().FullName, element.Id.IntegerValue));


                string header = string.Format("{0} (Category: {1} - Type: {2})", elementName, elementCategory, element.GetType().FullName);
                detailedLog.WriteLine(header);
                // Underlines the header with one dash per character, so a 30-character header gets
                // 30 dashes.
                for (int i = 0; i < header.Length; i++)
                    detailedLog.Write("-");
                detailedLog.WriteLine();

                // The element's type, or null when the id does not resolve to an ElementType. Null
                // writes "ObjectType: null" and skips the type block below.
                var objectType = element.Document.GetElement(element.GetTypeId()) as ElementType;

                detailedLog.WriteLine(string.Format("Id: {0}", element.Id.IntegerValue.ToString()));
                WriteElementPropertyName("DesignOption", element.DesignOption, detailedLog);
                WriteElementPropertyName("Group", element.GroupId, detailedLog);
                WriteElementPropertyName("Level", element.LevelId, detailedLog);
                WriteElementPropertyName("ObjectType", objectType, detailedLog);
                WriteElementPropertyName("PhaseCreated", element.CreatedPhaseId, detailedLog);
                WriteElementPropertyName("PhaseDemolished", element.DemolishedPhaseId, detailedLog);
                detailedLog.WriteLine();

                // Every instance parameter is listed with its value, display unit and parameter
                // type. Parameters without a Definition are skipped because the name and type come
                // from it.
                foreach (Parameter parameter in element.Parameters)
                {
                    if (parameter.Definition == null) continue;

                    string parameterName = parameter.Definition.Name;
                    string parameterValue = RevitUtilities.GetParameterValue(parameter);

                    string parameterDisplayUnitType = "";
                    // Wrapped so any exception from reading DisplayUnitType is logged as "?"
                    // rather than ending the detailed log.
                    try
                    {
                        parameterDisplayUnitType = parameter.DisplayUnitType.ToString();
                    }
                    catch
                    {
                        parameterDisplayUnitType = "?";
                    }

                    string parameterType = parameter.Definition.ParameterType.ToString();

                    detailedLog.WriteLine(string.Format("{0}: {1} (unit:{2}; type:{3})", parameterName, parameterValue, parameterDisplayUnitType, parameterType));
                }

                if (objectType != null)
                {
                    detailedLog.WriteLine();
                    detailedLog.WriteLine("    ObjectType parameters");
                    detailedLog.WriteLine("    ---------------------");
                    detailedLog.WriteLine("    Name: " + objectType.Name);
                    // Type parameters use a shorter indented line that leaves out the parameter
                    // type.
                    foreach (Parameter parameter in objectType.Parameters)
                    {
                        if (parameter.Definition == null) continue;

                        string parameterName = parameter.Definition.Name;
                        string parameterValue = RevitUtilities.GetParameterValue(parameter);

                        string parameterDisplayUnitType = "";
                        try
                        {
                            parameterDisplayUnitType = parameter.DisplayUnitType.ToString();
                        }
                        catch
                        {
                            parameterDisplayUnitType = "?";
                        }

                        detailedLog.WriteLine(string.Format("    {0}: {1} ({2})", parameterName, parameterValue, parameterDisplayUnitType));
                    }
                }
                if (element.Category != null)
                {
                    detailedLog.WriteLine();
                    detailedLog.WriteLine("    Category parameters");
                    detailedLog.WriteLine("    -------------------");
                    detailedLog.WriteLine("    Id: " + element.Category.Id);
                    detailedLog.WriteLine("    Name: " + element.Category.Name);
                    detailedLog.WriteLine("    Subcategories:");
                    // Lists only the names of the category's subcategories, one per line.
                    foreach (Category subcategory in element.Category.SubCategories)
                    {
                        detailedLog.WriteLine(string.Format("    {0}", subcategory.Name));
                    }
                }
                // Family instances also get their symbol's parameters. Here the unit comes from
                // RevitUtilities.GetDisplayUnitTypeForParameter rather than the parameter
                // property, still falling back to "?" on any exception.
                var familyInstance = element as FamilyInstance;
                if (familyInstance != null)
                {
                    var familySymbol = familyInstance.Symbol;
                    if (familySymbol != null)
                    {
                        detailedLog.WriteLine();
                        detailedLog.WriteLine("    FamilySymbol parameters");
                        detailedLog.WriteLine("    -----------------------");
                        detailedLog.WriteLine("    Id: " + familySymbol.Id);
                        detailedLog.WriteLine("    Name: " + familySymbol.Name);
                        foreach (Parameter parameter in familySymbol.Parameters)
                        {
                            if (parameter.Definition == null) continue;
                            string parameterName = parameter.Definition.Name;
                            string parameterValue = RevitUtilities.GetParameterValue(parameter);
                            string parameterDisplayUnitType = "";
                            try
                            {
                                parameterDisplayUnitType = RevitUtilities.GetDisplayUnitTypeForParameter(parameter).ToString();
                            }
                            catch (Exception)
                            {
                                parameterDisplayUnitType = "?";
                            }

                            detailedLog.WriteLine(string.Format("    {0}: {1} ({2})", parameterName, parameterValue, parameterDisplayUnitType));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This creates a sigma file from the external command data provided
        /// </summary>
        internal ExportResult Export(ref Guid guid, ExternalCommandData commandData, ProgressBarForm progressBar)
        {
            // guid identifies this project's data source and is passed by ref on to the extensible
            // storage lookup. The method throws before touching any file when either argument is
            // null, or when no category is configured and ExportAllCategories is off.
            if (commandData == null) throw new ArgumentNullException("commandData");
            if (progressBar == null) throw new ArgumentNullException("progressBar");
            if (_config.Categories.Count == 0 && !_config.ExportAllCategories) throw new ArgumentException("No categories selected to export");

            ExportResult exportResult = new ExportResult();

            // The same provider loads the existing target and saves the result, so the export
            // overwrites the file it read.
            XmlFileDataProvider provider = new XmlFileDataProvider(_sigmaFileName);
            Document document = commandData.Application.ActiveUIDocument.Document;

            // Fills the project parameter list that SetExportMappings iterates in all-parameters
            // mode, so it must run before the element loop.
            RevitUtilities.RetrieveProjectParameters(document);
            projectParameters = RevitUtilities.AllProjectParameters;

            ExternalDataSource dataSource = null;
            // An existing target is merged into. Its data source for this project is matched first
            // by the braced guid, then by project number, then by document path, and last by path
            // under a second provider type name.
            if (File.Exists(_sigmaFileName))
            {
                _sigmaFile = _repository.Load(provider);

                if (_sigmaFile != null)
                {
                    dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "guid", string.Format("{{{0}}}", guid), _sigmaFile);
                    if (dataSource == null)
                    {
                        dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "projectnumber", commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number, _sigmaFile);
                        if (dataSource == null)
                        {
                            dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "path", commandData.Application.ActiveUIDocument.Document.PathName, _sigmaFile);
                            if (dataSource == null) dataSource = _repository.FindExternalDataSourceByTypeAndProperty("Autodesk Revit 9.1", "path", document.PathName, _sigmaFile);
                        }
                        if (dataSource != null)
                        {
                            // A source found only by number or path gets its Name set to the same
                            // braced guid text used in the first lookup.
                            dataSource.Name = string.Format("{{{0}}}", guid); //add guid retroactively
                        }
                    }
                }
            }
            else
            {
                //Start from template file
                if (_config.UseTemplateFile && !string.IsNullOrEmpty(_config.TemplateFileName) && File.Exists(_config.TemplateFileName))
                {
                    // A template is used only when the target file does not exist yet and the
                    // option, the name and the file are all present. Otherwise the constructor's
                    // default file is kept.
                    XmlFileDataProvider templateProvider = new XmlFileDataProvider(_config.TemplateFileName);
                    _sigmaFile = _repository.Load(templateProvider);
                }
            }

            // newDataSource also decides whether deleted components are tracked. A freshly created
            // source has no earlier ids, so the deleted list stays empty and no per-element
            // cleanup runs.
            bool newDataSource = dataSource == null;
            if (newDataSource)
            {
                dataSource = new ExternalDataSource();

                // Picks the first free id of the form Revit_n. With Revit_1 and Revit_2 already
                // present, the loop stops at Revit_3.
                int dataSourceIndex = 0;
                do
                {
                    dataSourceIndex++;
                    dataSource.Id = string.Format("Revit_{0}", dataSourceIndex);
                } while (_repository.FindExternalDataSourceById(dataSource.Id, _sigmaFile) != null);

                dataSource.Name = string.Format("{{{0}}}", guid);
                dataSource.Provider.Type = RevitExternalDataProviderTypeName;
                // Project number and path are stored so the fallback lookups above can find this
                // source again when the guid does not match.
                dataSource.Provider.SetPropertyValue("projectnumber", document.ProjectInformation.Number);
                dataSource.Provider.SetPropertyValue("path", document.PathName);

                _sigmaFile.ProjectData.ExternalDataSources.Add(dataSource);
            }
            else
            {
                // Every external id this source already has anywhere in the tree is first assumed
                // deleted. Elements processed below remove their own ids and their parent group
                // ids, so only ids that no element claims remain in the result.
                FillListOfExternalIds(exportResult.ExternalIdListOfDeletedComponents, dataSource.Id, _sigmaFile.RootComponent);
            }

            // Creates the target folder if needed, so the file and the log files beside it can be
            // written.
            var file = new FileInfo(_sigmaFileName);
            file.Directory.Create();

            StreamWriter logExportedObjects = null;
            StreamWriter logExportedObjectsDetailed = null;
            StreamWriter logNonExportedObjects = null;
            StreamWriter logNonExportedObjectsDetailed = null;
            try
            {
                if (_config.LogExportedObjects)
                {
                    // Log files sit beside the target and reuse its name without the extension. A
                    // target Project.xml gives Project.ExportedObjects.txt and
                    // Project.ExportedObjectsDetailed.txt.
                    logExportedObjects = new StreamWriter(string.Format(@"{0}\{1}.ExportedObjects.txt", file.DirectoryName, file.Name.Substring(0, file.Name.Length - file.Extension.Length)));
                    logExportedObjects.WriteLine("Name\tCategory\tType\tId");
                    logExportedObjectsDetailed = new StreamWriter(string.Format(@"{0}\{1}.ExportedObjectsDetailed.txt", file.DirectoryName, file.Name.Substring(0, file.Name.Length - file.Extension.Length)));
                }
                if (_config.LogNonExportedObjects)
                {
                    // These logs record the elements that ElementFactory rejected, with the same
                    // naming pattern and header.
                    logNonExportedObjects = new StreamWriter(string.Format(@"{0}\{1}.NonExportedObjects.txt", file.DirectoryName, file.Name.Substring(0, file.Name.Length - file.Extension.Length)));
                    logNonExportedObjects.WriteLine("Name\tCategory\tType\tId");

                    logNonExportedObjectsDetailed = new StreamWriter(string.Format(@"{0}\{1}.NonExportedObjectsDetailed.txt", file.DirectoryName, file.Name.Substring(0, file.Name.Length - file.Extension.Length)));
                }


                _config.SetIsPresentFlag(true);


                // Configuration data is built from the document and its extensible storage for
                // this guid, then passed to ElementFactory for every element.
                ExportConfigurationData exportConfigData = new ExportConfigurationData(document, SigmaRevitToolsApplication.ExtensibleStorage(ref guid, document));
                IList<ElementCategoryFilter> categoryFilters = new List<ElementCategoryFilter>();

                // With all categories, the filters come from the model. Otherwise a category gets
                // one filter as soon as one of its object types is marked for export, and the
                // break stops a second filter for the same category.
                if (_config.ExportAllCategories)
                {
                    exportConfigData.PopulateFiltersFromModel(categoryFilters);
                }
                else
                {
                    foreach (KeyValuePair<int, ExportCategory> exportCategoryKvp in _config.Categories)
                    {
                        foreach (KeyValuePair<int, ExportObjectType> exportObjectTypeKvp in exportCategoryKvp.Value.ObjectTypes)
                        {
                            if (exportObjectTypeKvp.Value.Export)
                            {
                                ElementId id = new ElementId(exportCategoryKvp.Value.Id);
                                if (id != null)
                                {
                                    categoryFilters.Add(new ElementCategoryFilter(id));
                                    break;
                                }
                            }
                        }
                    }
                }
                ElementFilter catFilter = null;
                // Category filters are OR-ed together. With none, the collector stays unfiltered
                // and returns every non-type element of the document.
                if (categoryFilters.Count > 0) catFilter = new LogicalOrFilter(categoryFilters.ToList<ElementFilter>());

                FilteredElementCollector collector = new FilteredElementCollector(document);
                if (catFilter != null) collector.WherePasses(catFilter);
                // Element types are excluded, so only placed elements are counted and exported.
                // The count sets the progress bar maximum.
                collector.WhereElementIsNotElementType();
                int totalElements = collector.Count();

                string progressTitle = "Exporting {0} elements to Sigma...";
                bool buildLibrary = false;
                // Library mode comes from the file type, which a loaded file or template may have
                // changed since the constructor. It changes the progress text and is passed to the
                // factory, to component population and to parent building.
                if (_sigmaFile.FileType == SigmaFileFileType.Library)
                {
                    progressTitle = "Exporting {0} element types to Project Library...";
                    buildLibrary = true;
                }
                progressBar.Maximum = totalElements;
                progressBar.Text = string.Format(progressTitle, totalElements.ToString());

                // Set Sigma file name to Revit filename (minus the extension)
                if (document.Title != null) _sigmaFile.RootComponent.Name.Value = document.Title.Replace(".rvt", "");

                // If the operation parameter is set then we should make sure that the associates column
                // is present in the Sigmafile.

                if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
                {
                    // The operation column can only be switched on once the settings, contents
                    // sheet and column objects exist, so each missing link is created first.
                    if (_sigmaFile.ProjectSettings == null)
                        _sigmaFile.ProjectSettings = new ProjectSettings();

                    if (_sigmaFile.ProjectSettings.ContentsSheet == null)
                        _sigmaFile.ProjectSettings.ContentsSheet = new ContentsSheet();

                    if (_sigmaFile.ProjectSettings.ContentsSheet.Columns == null)
                        _sigmaFile.ProjectSettings.ContentsSheet.Columns = new ColumnState();

                    _sigmaFile.ProjectSettings.ContentsSheet.Columns.Operation = Check.Include;
                    _sigmaFile.ProjectSettings.ContentsSheet.Columns.OperationSpecified = true;
                }

                // If all object types itemized option is not set, then we should erase all the values of the component that exist 
                // under this data source, so that only newly imported items are included
                // This is also valid only for the synchronizing object types option
                if (_config.AllObjectTypesItemized == false)
                {
                    // This must run before the loop, because the loop below adds quantities onto
                    // components that already exist.
                    _repository.ClearValuesForDataSource(dataSource.Id, _sigmaFile.RootComponent);
                }

                // Element-level itemizing comes from the configuration only when no categories are
                // listed. With categories, false is passed to the factory and the import element's
                // own Itemize decides.
                bool itemizeElements = _config.Categories.Count == 0 ? _config.ItemizeElements : false;
                foreach (Element element in collector.ToElements())
                {
                    // Update the progressbar, do this at the beginning so that we can skip any
                    // element using a continue statement
                    progressBar.IncrementValue();

                    if (element == null) continue;

                    // A null import element means the element is not exported. It is logged and
                    // skipped before the id cleanup at the end of the iteration, so a previously
                    // exported element that is now rejected stays in the deleted list.
                    IRevitImportElement importElement = ElementFactory.GetImportElement(element, _config, exportConfigData, itemizeElements, buildLibrary);
                    if (importElement == null)
                    {
                        WriteRevitElement(element, logNonExportedObjects, logNonExportedObjectsDetailed);
                        continue;
                    }
                    WriteRevitElement(element, logExportedObjects, logExportedObjectsDetailed);

                    // The integer element id as text links components to this element within the
                    // data source; element 4711 gives "4711".
                    string externalId = element.Id.IntegerValue.ToString();
                    ComponentSearchResult result = _repository.FindComponentByExternalId(dataSource, externalId, _sigmaFile);

                    bool existingComponent = (result.Component == null ? false : true);

                    // To keep track of things, for existing components, we just update
                    // the quantity and the custom fields values


                    ComponentElement newComponent = null;

                    // If we don't need to itemize, we still need to keep the first element
                    // if there is one if found!
                    if (importElement.Itemize)
                    {
                        // Itemized elements keep one component each: the component already linked
                        // to this id is reused, otherwise a new one starts at quantity 0.
                        // Non-itemized elements always start from a new component that may later
                        // be merged into one of the same name.
                        if (existingComponent == false)
                        {
                            newComponent = _repository.CreateComponent();
                            newComponent.SetQuantity(0);
                        }
                        else
                        {
                            newComponent = result.Component;
                        }
                    }
                    else
                    {
                        newComponent = _repository.CreateComponent();
                        newComponent.SetQuantity(0);
                    }

                    // populates itemized number - from Family name by default
                    string oldName = newComponent.Name.Value == null ? "" : newComponent.Name.Value;
                    importElement.PopulateSigmaComponent(newComponent, document, _config, buildLibrary);
                    // A reused component keeps its existing name over the one
                    // PopulateSigmaComponent wrote. A new component has no name yet, so the
                    // populated name stays.
                    if (oldName.Length > 0) newComponent.Name.Value = oldName;
                    // Units are renamed through the configuration's translation table when the
                    // unit is a key in it, so a table entry from "A" to "B" turns unit "A" into
                    // "B".
                    if (newComponent.Unit != null && _config.UnitTranslations.ContainsKey(newComponent.Unit)) newComponent.Unit = _config.UnitTranslations[newComponent.Unit];

                    //Itemized object shouldn't be exported if there is no quantity (probably because they are not related to the category selected or they are provisoned in a solid or part of group)
                    bool primaryDesignOption = element.DesignOption == null || element.DesignOption.IsPrimary;
                    // Only components with a non-zero regulated quantity or a formula are written,
                    // and only from elements outside design options or in a primary option. Other
                    // elements fall through to the id cleanup, so they are not reported as
                    // deleted.
                    if ((newComponent.GetRegulatedQuantity() != 0 || newComponent.HasFormula) & primaryDesignOption)
                    {
                        // normal logic
                        if (newComponent.Unit != null && _config.UnitTranslations.ContainsKey(newComponent.Unit)) newComponent.Unit = _config.UnitTranslations[newComponent.Unit];

                        //setting common properties
                        if (_config.ElementCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
                            newComponent.Number.Value = RevitUtilities.GetParameterValueFromElementOrType(element, _config.ElementCostReferenceParameter);
                        // The object type cost reference is only a fallback when the element-level
                        // reference left the number empty.
                        if (string.IsNullOrEmpty(newComponent.Number.Value) && _config.ObjectTypeCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
                            newComponent.Number.Value = RevitUtilities.GetParameterValueFromElementOrType(element, _config.ObjectTypeCostReferenceParameter);
                        if (_config.CategoryParameter.ParameterType != GroupByParameterType.Undefined)
                            newComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(element, _config.CategoryParameter);
                        if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
                            newComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(element, _config.OperationParameter);

                        // An unnamed component is named after its category in brackets, such as
                        // "(Walls)". Without a category the name stays empty.
                        if (string.IsNullOrEmpty(newComponent.Name.Value))
                        {
                            if (element.Category != null) newComponent.Name.Value = string.Format("({0})", element.Category.Name);
                        }

                        // The parent chain is resolved before deciding how to attach, using the
                        // component number for the number and regex breakdown rules.
                        ComponentElement parentOfNewComponent = FindOrCreateParentComponent(document, element, dataSource, newComponent.Number.Value, buildLibrary, exportResult);

                        // if updateQuantity is false and the existing component was after a rule we need to be sure that the component is correctly updated

                        double existingComponentQuantityPerUnit = 0;
                        // A non-itemized element linked to a component whose unit now differs
                        // (compared ignoring case) loses that link and its parent. It is then
                        // summed by name below instead of updating a component with another unit.
                        if (importElement.Itemize == false && result.ParentComponent != null && String.Compare(newComponent.Unit, result.Component.Unit, true) != 0)
                        {
                            result.Component.ExternalData.Remove(new ExternalDataElementItem(dataSource.Id, externalId));
                            result.ParentComponent = null;
                        }

                        // This branch covers itemized elements and non-itemized elements still
                        // linked to an existing component.
                        if (importElement.Itemize || result.ParentComponent != null)
                        {
                            // An existing component stays where it is, even when the breakdown
                            // would now give a different parent.
                            if (existingComponent == false)
                            {
                                _repository.AddComponentToParent(newComponent, parentOfNewComponent);
                            }

                            // Define custom fields
                            if (importElement.Itemize || existingComponent == false)
                            {
                                // Fresh and itemized components get all their fields set. Only new
                                // components outside library mode get the external id link, since
                                // a reused one is already linked.
                                SetComponentCustomFields(element, newComponent);
                                if (existingComponent == false && buildLibrary == false)
                                {
                                    newComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, externalId));
                                }
                            }
                            else
                            {
                                // A non-itemized element already linked to a component adds its
                                // quantity to it: 3 already held plus 2 from this element gives 5.
                                // The quantity from before the addition is kept for the material
                                // formula below.
                                ComponentElement targetComponent = result.Component;
                                if (buildLibrary == false)
                                {
                                    //readding quantity from itemized object type
                                    existingComponentQuantityPerUnit = targetComponent.GetRegulatedQuantity();
                                    targetComponent.SetQuantity(targetComponent.QuantityUnregulated + newComponent.QuantityUnregulated);
                                }
                                //updating custom fields from itemized object type
                                UpdateCustomFields(element, targetComponent);
                                // From here newComponent refers to the stored component, so
                                // material children below attach to it and not to the discarded
                                // temporary one.
                                newComponent = targetComponent; // Make sure the material relationship still works
                            }
                        }
                        else
                        {
                            //We are not itemizing, we'll try to sum up objects by name
                            ComponentElement comp = _repository.FindComponentByName(parentOfNewComponent, newComponent.Name.Value, newComponent.Unit);

                            // Without itemizing, elements with the same name and unit under the
                            // same parent are summed into one component, so walls with 10 and 4
                            // give one component with 14. A name not yet present adds the
                            // temporary component itself.
                            if (comp == null)
                            {
                                _repository.AddComponentToParent(newComponent, parentOfNewComponent);
                                SetComponentCustomFields(element, newComponent);
                            }
                            else
                            {
                                if (buildLibrary == false)
                                {
                                    existingComponentQuantityPerUnit = comp.GetRegulatedQuantity();
                                    comp.SetQuantity(comp.QuantityUnregulated + newComponent.QuantityUnregulated);
                                }
                                UpdateCustomFields(element, comp);
                                newComponent = comp;
                            }

                            if (buildLibrary == false)
                            {
                                // Every summed element links its id to the shared component, so
                                // each element can later be matched and cleared from the deleted
                                // list.
                                newComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, externalId));
                            }
                        }


                        if (_config.UpdateCostPrice)
                        {
                            // The "Cost" parameter is parsed with the current culture. A missing
                            // or unreadable value leaves 0 from TryParse, and 0 still overwrites
                            // the unit price.
                            string value = RevitUtilities.GetParameterValueFromElementOrType(element, new GroupByParameter(GroupByParameterType.NamedParameter, "Cost"));

                            double costPrice = 0;

                            double.TryParse(value, out costPrice);
                            newComponent.UnitPrice = costPrice;
                        }

                        // Material handling (if something was modified in this integration)
                        if (buildLibrary == false)
                        {
                            RevitMaterialCollection materialCollection = new RevitMaterialCollection();

                            // Materials are only handled outside library mode. Passing false
                            // excludes paint materials.
                            foreach (ElementId materialId in element.GetMaterialIds(false))
                            {
                                Material material = element.Document.GetElement(materialId) as Material;
                                if (material == null) continue;

                                // Material settings come from the import element's object type,
                                // indexed by the material's integer id. Unexported materials and
                                // those without a quantity field are skipped.
                                ExportMaterial exportMaterial = importElement.ObjectType.Materials[material.Id.IntegerValue];
                                if (exportMaterial == null || !exportMaterial.Export || exportMaterial.ExportQuantityField == ExportMaterialQuantityFields.Undefined)
                                {
                                    continue;
                                }
                                // Make a fake component, search within direct children of internal component based on material name
                                string materialComponentName = string.Format("Material: {0}", material.Name);

                                // Each material becomes a child component named "Material: " plus
                                // the material name, reused when a direct child with that name
                                // already exists.
                                ComponentElement materialComponent = null;
                                if (newComponent.Components != null)
                                {
                                    foreach (ComponentElement t in newComponent.Components)
                                    {
                                        if (t.Name.Value == materialComponentName)
                                        {
                                            materialComponent = t;
                                            break;
                                        }
                                    }
                                }

                                if (materialComponent == null)
                                {
                                    materialComponent = _repository.CreateComponent(newComponent);
                                    materialComponent.SetQuantity(0);
                                    materialComponent.Name.Value = materialComponentName;
                                }

                                // The material quantity is stored per unit of its parent.
                                // Itemized, a volume of 2 under a parent of 4 gives 0.5. Summed,
                                // the old per-unit value is multiplied back by the parent's
                                // earlier quantity before adding: 0.5 × 4 plus a new 3, over the
                                // new total of 6, gives 5/6 ≈ 0.83.
                                double fakeComponentQuantity = 0;
                                switch (exportMaterial.ExportQuantityField)
                                {
                                    case ExportMaterialQuantityFields.Area:
                                        DisplayUnitType materialAreaExportUnitType;
                                        if (exportMaterial.ExportUnit == ExportUnits.Default)
                                        {
                                            // Default export units follow the document's area
                                            // display units. Otherwise the configured unit is
                                            // turned into a Revit display unit type, and the
                                            // component unit takes its friendly name.
                                            materialAreaExportUnitType = document.GetUnits().GetFormatOptions(UnitType.UT_Area).DisplayUnits;
                                        }
                                        else
                                        {
                                            materialAreaExportUnitType = RevitUtilities.GetRevitDisplayUnitType(exportMaterial.ExportUnit);
                                        }
                                        materialComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(materialAreaExportUnitType);
                                        if (materialComponent.Unit != null && _config.UnitTranslations.ContainsKey(materialComponent.Unit)) materialComponent.Unit = _config.UnitTranslations[materialComponent.Unit];

                                        // Material area comes in Revit internal units and is
                                        // converted with the chosen display unit type before it is
                                        // stored.
                                        fakeComponentQuantity = element.GetMaterialArea(materialId, false);
                                        fakeComponentQuantity = Calculator.ConvertRevitQuantityToRealQuantity(fakeComponentQuantity, materialAreaExportUnitType);
                                        break;
                                    case ExportMaterialQuantityFields.Volume:
                                        DisplayUnitType materialVolumeExportUnitType;
                                        if (exportMaterial.ExportUnit == ExportUnits.Default)
                                        {
                                            materialVolumeExportUnitType = document.GetUnits().GetFormatOptions(UnitType.UT_Volume).DisplayUnits;
                                        }
                                        else
                                        {
                                            materialVolumeExportUnitType = RevitUtilities.GetRevitDisplayUnitType(exportMaterial.ExportUnit);
                                        }
                                        materialComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(materialVolumeExportUnitType);
                                        if (materialComponent.Unit != null && _config.UnitTranslations.ContainsKey(materialComponent.Unit)) materialComponent.Unit = _config.UnitTranslations[materialComponent.Unit];

                                        // Volume follows the same pattern, using the document's
                                        // volume display units.
                                        fakeComponentQuantity = element.GetMaterialVolume(materialId);
                                        fakeComponentQuantity = Calculator.ConvertRevitQuantityToRealQuantity(fakeComponentQuantity, materialVolumeExportUnitType);
                                        break;
                                    default:
                                        // Undefined was skipped above, so only enum values this
                                        // switch does not list reach here.
                                        throw new ApplicationException("Unknown export materials enum value");
                                }

                                //We are itemizing so material component quantity does not need to take into account existing elements / recalculation needs to be triggered everytime an element is itemized
                                if (importElement.Itemize) materialComponent.SetQuantity(fakeComponentQuantity / newComponent.GetRegulatedQuantity());
                                else materialComponent.SetQuantity((existingComponentQuantityPerUnit * materialComponent.GetRegulatedQuantity() + fakeComponentQuantity) / newComponent.GetRegulatedQuantity());
                                // The material component's number is the material's Keynote
                                // parameter.
                                materialComponent.Number.Value = RevitUtilities.GetParameterValue(material.Parameters, "Keynote");
                            }

                            //sum up extra-quantity elements
                            foreach (ExportAdjacentElement extra in importElement.ObjectType.AdjacentElements.Values)
                            {
                                // Extras with Id 1 add wall finishes and extras with Id 2 add
                                // floor finishes. Both apply only when the element is a Room;
                                // other ids are ignored.
                                if (!extra.Export)
                                    continue;

                                switch (extra.Id)
                                {
                                    case 1:
                                        var roomForWallFinishes = element as Room;
                                        if (roomForWallFinishes == null)
                                        {
                                            // Extra: wall finishes are defined by a room adjacency
                                            break;
                                        }

                                        // Boundaries are measured at the location the document's
                                        // area and volume settings use for rooms, so finish
                                        // lengths follow the same boundary as room areas.
                                        AreaVolumeSettings settings = AreaVolumeSettings.GetAreaVolumeSettings(element.Document);
                                        SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions();
                                        options.SpatialElementBoundaryLocation = settings.GetSpatialElementBoundaryLocation(SpatialElementType.Room);

                                        IList<IList<BoundarySegment>> segments = roomForWallFinishes.GetBoundarySegments(options);

                                        // A room may have several boundary loops, such as an outer
                                        // loop and inner ones, and each segment of each loop is
                                        // handled.
                                        if (segments != null && segments.Count > 0)
                                        {
                                            //number of segments in one space 
                                            //could be used to determine the wall finish status: single, double, corner...

                                            foreach (IList<BoundarySegment> segmentsList in segments)
                                            {
                                                if (segmentsList == null || segmentsList.Count <= 0)
                                                    continue;

                                                foreach (var segment in segmentsList)
                                                {
                                                    Element wall = element.Document.GetElement(segment.ElementId);
                                                    // Only segments whose boundary element is a Wall
                                                    // produce a finish; other boundaries are skipped.
                                                    if (!(wall is Wall))
                                                    {
                                                        continue;
                                                    }

                                                    // Each room and wall pair has its own finish id:
                                                    // room 100 and wall 200 give "100_200". One wall
                                                    // bordering two rooms therefore yields two finishes.
                                                    string wallFinishExternalId = string.Format("{0}_{1}", externalId, segment.ElementId.IntegerValue);

                                                    // Default wall finish for all rooms
                                                    string wallFinishNumber = "";

                                                    // Use the wall finish code of the room
                                                    wallFinishNumber = RevitUtilities.GetParameterValue(roomForWallFinishes, "Wall Finish Code");

                                                    // if not found, use the default for all rooms
                                                    if (string.IsNullOrEmpty(wallFinishNumber))
                                                        wallFinishNumber = extra.Code;

                                                    //See if the wall already was connected to the same room
                                                    ComponentElement wallFinishComponent = null;
                                                    // An existing finish for the pair is reused.
                                                    // Otherwise one is created under the parent chain
                                                    // built for the room with the finish number, and
                                                    // outside library mode it is linked to the pair id.
                                                    ComponentSearchResult wallFinishSearchResult = _repository.FindComponentByExternalId(dataSource, wallFinishExternalId, _sigmaFile);
                                                    if (wallFinishSearchResult.Component != null)
                                                    {
                                                        wallFinishComponent = wallFinishSearchResult.Component;
                                                    }
                                                    else
                                                    {
                                                        ComponentElement extraParentComponent =
                                                            FindOrCreateParentComponent(document, roomForWallFinishes, dataSource, wallFinishNumber, false, exportResult);
                                                        wallFinishComponent = _repository.CreateComponent(extraParentComponent);
                                                        wallFinishComponent.SetQuantity(0);
                                                        if (buildLibrary == false)
                                                        {
                                                            wallFinishComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, wallFinishExternalId));
                                                        }
                                                    }

                                                    // On the first segment of a pair from the previous
                                                    // export, the id leaves the deleted list and the
                                                    // length restarts from 0. Later segments of the same
                                                    // pair in this run find the id gone and add on, so
                                                    // segments of 3 m and 2 m give 5 m.
                                                    if (exportResult.ExternalIdListOfDeletedComponents.ContainsKey(wallFinishExternalId))
                                                    {
                                                        RemoveExternalIdsForElement(exportResult, document, wall, wallFinishExternalId);
                                                        wallFinishComponent.SetQuantity(0);
                                                    }

                                                    wallFinishComponent.Number.Value = wallFinishNumber;
                                                    // Category and operation come from the wall. The
                                                    // name also comes from the wall, through the
                                                    // configured text field parameter.
                                                    wallFinishComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(wall, _config.CategoryParameter);
                                                    wallFinishComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(wall, _config.OperationParameter);

                                                    // Overwritting previously calculated name
                                                    // Currently using specific GroupByParameter to get this name...
                                                    wallFinishComponent.Name.Value = RevitUtilities.GetElementName(wall, _config.TextFieldParameter);
                                                    // Length is kept in metres: each segment's curve
                                                    // length is converted and added to the running
                                                    // Amount.
                                                    wallFinishComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(DisplayUnitType.DUT_METERS);
                                                    wallFinishComponent.SetQuantity(wallFinishComponent.Amount + Calculator.ConvertRevitQuantityToRealQuantity(segment.GetCurve().Length, DisplayUnitType.DUT_METERS));

                                                    // Store the wall ID? though we could re-calculate. 
                                                    // Also we should store the Room & Wall relationship, since there 
                                                    // could be multiple rooms per wall...
                                                    SetOrCreateCustomField(_repository, _sigmaFile, wallFinishComponent, "Revit_Room", "Room", roomForWallFinishes);
                                                    // Room and level names are stored as custom fields,
                                                    // and SetOrCreateCustomField skips a null level.
                                                    SetOrCreateCustomField(_repository, _sigmaFile, wallFinishComponent, "Revit_Level", "Level", ((SpatialElement)roomForWallFinishes).Level);
                                                    var wallParam = wall.get_Parameter(BuiltInParameter.ROOM_HEIGHT);
                                                    // Room height is taken from the wall's ROOM_HEIGHT
                                                    // parameter when it has one, converted to metres and
                                                    // stored as text.
                                                    if (wallParam != null)
                                                        _repository.SetOrCreateCustomField(_sigmaFile, wallFinishComponent, "Revit_RoomHeight", "Room Height", Calculator.ConvertRevitQuantityToRealQuantity(wallParam.AsDouble(), DisplayUnitType.DUT_METERS).ToString());
                                                }
                                            }
                                        }

                                        break;
                                    case 2:
                                        var roomForFloorFinishes = element as Room;
                                        if (roomForFloorFinishes == null)
                                        {
                                            // Extra: floor finishes are defined by a room adjacency
                                            break;
                                        }

                                        // There is one floor finish per room, keyed as "Floor_"
                                        // plus the room id, such as "Floor_100".
                                        string floorFinishExternalId = string.Format("Floor_{0}", externalId);

                                        // Default floor finish for all rooms
                                        string floorFinishNumber = "";

                                        // Use the floor finish code of the room
                                        floorFinishNumber = RevitUtilities.GetParameterValue(roomForFloorFinishes, "Floor Finish Code");

                                        // if not found, use the default for all rooms
                                        if (string.IsNullOrEmpty(floorFinishNumber))
                                            floorFinishNumber = extra.Code;

                                        //See if the floor already was connected to the same room
                                        ComponentElement floorFinishComponent = null;
                                        ComponentSearchResult floorFinishSearchResult = _repository.FindComponentByExternalId(dataSource, floorFinishExternalId, _sigmaFile);
                                        if (floorFinishSearchResult.Component != null)
                                        {
                                            floorFinishComponent = floorFinishSearchResult.Component;
                                        }
                                        else
                                        {
                                            ComponentElement extraParentComponent =
                                                FindOrCreateParentComponent(document, roomForFloorFinishes, dataSource, floorFinishNumber, false, exportResult);
                                            floorFinishComponent = _repository.CreateComponent(extraParentComponent);
                                            floorFinishComponent.SetQuantity(0);
                                            if (buildLibrary == false)
                                            {
                                                floorFinishComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, floorFinishExternalId));
                                            }
                                        }

                                        // As with walls, a floor finish from the previous export
                                        // leaves the deleted list. Its quantity is then replaced,
                                        // not added, so repeating the export does not grow it.
                                        if (exportResult.ExternalIdListOfDeletedComponents.ContainsKey(floorFinishExternalId))
                                        {
                                            RemoveExternalIdsForElement(exportResult, document, roomForFloorFinishes, floorFinishExternalId);
                                            floorFinishComponent.SetQuantity(0);
                                        }

                                        floorFinishComponent.Number.Value = floorFinishNumber;
                                        floorFinishComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(roomForFloorFinishes, _config.CategoryParameter);
                                        floorFinishComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(roomForFloorFinishes, _config.OperationParameter);

                                        // Overwritting previously calculated name
                                        // Currently using specific GroupByParameter to get this name...
                                        floorFinishComponent.Name.Value =
                                            string.Format("{0} (Floor)",
                                            RevitUtilities.GetElementName(roomForFloorFinishes, _config.TextFieldParameter));
                                        floorFinishComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(DisplayUnitType.DUT_SQUARE_METERS);
                                        // The room's Area, converted to square metres, becomes the
                                        // quantity.
                                        floorFinishComponent.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(roomForFloorFinishes.Area, DisplayUnitType.DUT_SQUARE_METERS));

                                        // Store the wall ID? though we could re-calculate. 
                                        // Also we should store the Room & Wall relationship, since there 
                                        // could be multiple rooms per wall...
                                        SetOrCreateCustomField(_repository, _sigmaFile, floorFinishComponent, "Revit_Room", "Room", roomForFloorFinishes);
                                        SetOrCreateCustomField(_repository, _sigmaFile, floorFinishComponent, "Revit_Level", "Level", roomForFloorFinishes.Level);
                                        var param = roomForFloorFinishes.get_Parameter(BuiltInParameter.ROOM_HEIGHT);
                                        if (param != null)
                                            _repository.SetOrCreateCustomField(_sigmaFile, floorFinishComponent, "Revit_RoomHeight", "Room Height", Calculator.ConvertRevitQuantityToRealQuantity(param.AsDouble(), DisplayUnitType.DUT_METERS).ToString());
                                        break;
                                }
                            }
                        }

                    }

                    //Delete external id of component for non exported components, so that deleted objects can be removed
                    if (!buildLibrary && !newDataSource) RemoveExternalIdsForElement(exportResult, document, element, externalId);
                }

                // In merge mode, every element that got past ElementFactory has now removed its
                // own id and its parent group ids from the deleted list, so what remains are ids
                // no current element claimed. Recalculation is then flagged on the file to be
                // saved.
                _sigmaFile.Recalculate = true;
                _sigmaFile.RecalculateSpecified = true;
                // Sorting is set on the repository just before saving.
                _repository.SortBy = _config.SortBy;

                _repository.Save(provider, _sigmaFile);
            }
            finally
            {
                // Logs are closed even when the export throws; in that case the file is not saved.
                if (logExportedObjects != null)
                {
                    logExportedObjects.Close();
                    logExportedObjects.Dispose();
                }
                if (logExportedObjectsDetailed != null)
                {
                    logExportedObjectsDetailed.Close();
                    logExportedObjectsDetailed.Dispose();
                }
                if (logNonExportedObjects != null)
                {
                    logNonExportedObjects.Close();
                    logNonExportedObjects.Dispose();
                }
                if (logNonExportedObjectsDetailed != null)
                {
                    logNonExportedObjectsDetailed.Close();
                    logNonExportedObjectsDetailed.Dispose();
                }
            }

            return exportResult;
        }

        /// <summary>
        /// Removes the element's own id from the deleted list, along with the id of every breakdown
        /// group it resolves to, such as a level group stored under the level's integer id. Groups
        /// still used by some element are then not reported as deleted. Keys that are missing are
        /// ignored.
        /// </summary>
        private void RemoveExternalIdsForElement(ExportResult result, Document document, Element element, string externalId)
        {
            foreach (var costBreakdownStructure in _config.CostBreakdownStructure)
            {
                RevitElementInfo parameterInfo = GetElementInfoFromRevitParameter(document, element, costBreakdownStructure);
                if (parameterInfo != null)
                    if (result.ExternalIdListOfDeletedComponents.ContainsKey(parameterInfo.Id.ToString()))
                        result.ExternalIdListOfDeletedComponents.Remove(parameterInfo.Id.ToString());
            }
            if (result.ExternalIdListOfDeletedComponents.ContainsKey(externalId))
                result.ExternalIdListOfDeletedComponents.Remove(externalId);
        }

        /// <summary>
        /// Stores the element's Name under the given field. It does nothing for a null element,
        /// which covers unresolved levels, phases and types.
        /// </summary>
        public void SetOrCreateCustomField(SigmaFileRepository repository, SigmaFile file, ComponentElement component, string customFieldId, string customFieldName, Element element)
        {
            if (element == null)
                return;

            repository.SetOrCreateCustomField(file, component, customFieldId, customFieldName, element.Name);
        }

        /// <summary>
        /// Looks the mapped name up among the instance parameters first, then on the type or family
        /// symbol.
        /// </summary>
        private Parameter GetParameter(Element element, ParameterSet elementParamenters, string mapping)
        {
            Parameter parameter = null;
            parameter = RevitUtilities.GetParameterByName(elementParamenters, mapping);
            if (parameter == null) parameter = RevitUtilities.GetParameterFromObjectTypeOrFamilySymbol(element, mapping);
            return parameter;
        }

        /// <summary>
        /// For each mapping, first copies a matching parameter into a field whose id is "Revit_"
        /// plus the parameter name with spaces as underscores, so "Fire Rating" gives
        /// "Revit_Fire_Rating". Then it handles the special tokens from element properties. A value
        /// that matches both ways is written both ways.
        /// </summary>
        private void SetComponentCustomFields(Element element, ComponentElement component)
        {
            SetExportMappings(element);
            ParameterSet elementParamenters = element.Parameters;

            // Set once a parameter has produced the Revit_Family field, so the later Family token
            // does not overwrite it with the instance name. It stays set for the rest of the
            // mappings.
            bool elementIsFamilyInstance = false; //will allow finalize if the element is a familyInstance

            // Export all parameters to component custom fields
            foreach (KeyValuePair<string, string> mapping in exportMappings)
            {
                Parameter elementParameter = GetParameter(element, elementParamenters, mapping.Value);
                if (elementParameter != null)
                {
                    string customFieldDefinitionId = string.Format("Revit_{0}", elementParameter.Definition.Name.Replace(" ", "_"));
                    string unit = "";
                    // Numeric parameters get their unit in brackets after the key, so key "Length"
                    // with unit "m" gives the display name "Length(m)".
                    if (elementParameter.StorageType == StorageType.Double)
                    {
                        unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(elementParameter));
                        if (_config.UnitTranslations.ContainsKey(unit)) unit = _config.UnitTranslations[unit];
                        unit = string.Format("({0})", unit);
                    }
                    string customFieldDisplayName = mapping.Key + (unit != String.Empty ? unit : "");
                    string customFieldValue = GetParameterValue(element, elementParameter);
                    CustomFieldDefinition customFieldDefinition = _repository.GetCustomFieldDefinition(_sigmaFile, customFieldDefinitionId);
                    // An empty value never creates a new definition, but it does overwrite the
                    // value of a field that already exists.
                    if (customFieldDefinition != null || !string.IsNullOrEmpty(customFieldValue))
                    {
                        if (string.Compare(customFieldDefinitionId, "Revit_Family", StringComparison.InvariantCultureIgnoreCase) == 0) elementIsFamilyInstance = true;
                        if (customFieldDefinition == null)
                            customFieldDefinition = _repository.CreateCustomFieldDefinition(_sigmaFile, customFieldDefinitionId);
                        customFieldDefinition.DisplayName = customFieldDisplayName;
                        _repository.SetCustomFieldValue(component, customFieldDefinitionId, customFieldValue);
                    }
                }

                // Look for a value in case there is a static value in quotes
                if (mapping.Value.StartsWith("\"") && mapping.Value.EndsWith("\""))
                {
                    // A mapping value in double quotes is a literal: a quoted Steel stores Steel
                    // under "Revit_" plus the key.
                    string customFieldValue = mapping.Value.Trim().Substring(1, mapping.Value.Trim().Length - 2);
                    _repository.SetOrCreateCustomField(_sigmaFile, component, string.Format("Revit_{0}", mapping.Key.Replace(" ", "_")), mapping.Key, customFieldValue);
                }
                // ID is matched ignoring case and stores the integer element id. The other tokens
                // below must match exactly.
                if (mapping.Value.ToUpper().Equals("ID"))
                    _repository.SetOrCreateCustomField(_sigmaFile, component, string.Format("Revit_ElementID"), mapping.Key, element.Id.IntegerValue.ToString());
                // The level, type and phase tokens resolve the element's ids to elements and store
                // their names.
                if (mapping.Value.Equals("Level"))
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_Level", mapping.Key, element.Document.GetElement(element.LevelId));
                if (mapping.Value.Equals("ObjectType"))
                {
                    ElementType objectType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_ObjectType", mapping.Key, objectType);
                }
                if (mapping.Value.Equals("PhaseCreated"))
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_PhaseCreated", mapping.Key, element.Document.GetElement(element.CreatedPhaseId));
                if (mapping.Value.Equals("PhaseDemolished"))
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_PhaseDemolished", mapping.Key, element.Document.GetElement(element.DemolishedPhaseId));
                // Category needs a non-null category. Direction is stored only when it resolves to
                // something other than Unknown.
                if (element.Category != null && mapping.Value.Equals("Category"))
                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Category", mapping.Key, element.Category.Name);
                if (mapping.Value.Equals("Direction"))
                {
                    // Standard direction of element
                    var elementDirection = RevitUtilities.GetDirectionForElement(element.Document, element);
                    if (elementDirection != RevitUtilities.ElementDirection.Unknown)
                        _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Direction", mapping.Key, elementDirection.ToString());
                }

                //Family instances are placed in rooms and have a FromRoom and ToRoom properties
                if (familyInstanceParameters.Contains(mapping.Value))
                {
                    // Family instance tokens only act on FamilyInstance elements. For other
                    // elements they add nothing here beyond any parameter match above.
                    var familyInstanceElement = element as FamilyInstance;
                    if (familyInstanceElement != null)
                    {
                        if (mapping.Value.Equals("Family") && !elementIsFamilyInstance)
                            _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Family", mapping.Key, familyInstanceElement.Name);
                        if (mapping.Value.Equals("Room"))
                        {
                            // Room lookups are wrapped, and any exception is ignored, leaving the
                            // field unset for that element.
                            try
                            {
                                if (familyInstanceElement.Room != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Room", mapping.Key, familyInstanceElement.Room.Name);
                                //HOST ROOM EXCEPTION, room takes precedence over host
                                var roomElement = element as Room;
                                if (roomElement != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Room", "Revit_Room", roomElement.Name);
                            }
                            catch { }
                        }
                        if (mapping.Value.Equals("FromRoom"))
                        {
                            try
                            {
                                if (familyInstanceElement.FromRoom != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_FromRoom", mapping.Key, familyInstanceElement.FromRoom.Name);
                            }
                            catch { }
                        }
                        if (mapping.Value.Equals("ToRoom"))
                        {
                            try
                            {
                                if (familyInstanceElement.ToRoom != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_ToRoom", mapping.Key, familyInstanceElement.ToRoom.Name);
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when another element joins an existing component. For ID the new id is appended
        /// to Revit_ElementID. For other mappings, a value that differs from the stored one empties
        /// the field and drops the mapping, so a field keeps its value only while all summed
        /// elements agree: "EI60" then "EI30" leaves it empty. An empty or missing value leaves the
        /// field alone.
        /// </summary>
        private void UpdateCustomFields(Element element, ComponentElement existingComponent)
        {
            //add export mappings to ensure that all the parameters are updated
            SetExportMappings(element);

            ParameterSet elementParameters = element.Parameters;
            List<string> keysToRemove = new List<string>();
            foreach (KeyValuePair<string, string> mapping in exportMappings)
            {
                string value = null;
                //test if parameter value = "Id" - Standard Revit parameter
                if (mapping.Value.ToUpper() == "ID")
                {
                    value = element.Id.IntegerValue.ToString();
                    //Update only Revit_ElementId parameters - existing one
                    CustomFieldValue customFieldValue = existingComponent.CustomFieldValues.Find(delegate(CustomFieldValue cfv) { return cfv.DefinitionId == "Revit_ElementID"; });
                    // Ids from summed elements are appended, giving for example "101, 102", when
                    // the Revit_ElementID field exists on the component.
                    if (customFieldValue != null)
                        customFieldValue.Value += string.Format(", {0}", value);
                }
                else
                {
                    Parameter elementParameter = GetParameter(element, elementParameters, mapping.Value);
                    //update the parameter if it's found in the document
                    if (elementParameter != null)
                        value = GetParameterValue(element, elementParameter);

                    // The stored field is matched by "Revit_" plus the mapping key.
                    CustomFieldValue customFieldValue = existingComponent.CustomFieldValues.Find(delegate(CustomFieldValue cfv) { return cfv.DefinitionId == string.Format("Revit_{0}", mapping.Key); });
                    //the parameter name will be deleted if the parameter is not found in the document or different than zero in one of the elements
                    //The export mappings will be remade to exclude the deleted one
                    //the custom field will be converted in fixed text
                    if (customFieldValue != null && !string.IsNullOrEmpty(value) && String.Compare(value, customFieldValue.Value) != 0)
                    {
                        customFieldValue.Value = string.Empty;
                        keysToRemove.Add(mapping.Key);
                    }
                }
            }
            //remove any parameters that are not the same for different objects
            foreach (string cf in keysToRemove) exportMappings.Remove(cf);
        }

        /// <summary>
        /// Numbers are converted with the parameter's display unit and rounded to two decimals, so
        /// 3.14159 becomes 3.14. The result is written in the current culture, so a comma culture
        /// gives 3,14. Other storage types go through RevitUtilities.GetParameterValue.
        /// </summary>
        private static string GetParameterValue(Element element, Parameter parameter)
        {
            string value = "";
            if (parameter.StorageType == StorageType.Double)
            {
                value = Calculator.ConvertRevitQuantityToRealQuantity(parameter.AsDouble(), RevitUtilities.GetDisplayUnitTypeForParameter(parameter)).ToString(CultureInfo.InvariantCulture);
                double i = 0;
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out i))
                    value = Math.Round(i, 2).ToString();
            }
            else
            {
                value = RevitUtilities.GetParameterValue(parameter);
            }
            return value;
        }

        //adds additional mappings not included in export mappings from config
        private void SetExportMappings(Element element)
        {
            // In all-parameters mode, each parameter is added with its name, spaces turned into
            // underscores, as key and the original name as value, so "Fire_Rating" maps to "Fire
            // Rating". ElementId and Yes/No parameters are left out. Entries are only ever added,
            // so mappings from earlier elements stay.
            if (_config.ExportAllParameters) //adding a custom field for each element's parameter
            {
                foreach (Parameter parameter in element.Parameters)
                {
                    //only reading string/int/double parameters, readonly string and element type parameters will be ignored
                    if (parameter.Definition != null)
                        if (parameter.StorageType != StorageType.ElementId && !(parameter.Definition.ParameterType == ParameterType.YesNo))
                            if (!exportMappings.ContainsKey(parameter.Definition.Name.Replace(" ", "_")))
                                exportMappings.Add(parameter.Definition.Name.Replace(" ", "_"), parameter.Definition.Name);
                }
                // Standard, family instance and project parameter names map to themselves. They
                // are added after the element's own parameters and never replace an existing key.
                foreach (var s in standardParameters) //add all the standard parameter mappings
                {
                    if (!exportMappings.ContainsKey(s)) exportMappings.Add(s, s);
                }
                foreach (var d in familyInstanceParameters) //add all the family instance mappings
                {
                    if (!exportMappings.ContainsKey(d)) exportMappings.Add(d, d);
                }
                foreach (var d in projectParameters) //add all project parameter mappings
                {
                    if (!exportMappings.ContainsKey(d)) exportMappings.Add(d, d);
                }
            }
            else
            {
                //add the custommapping
                if (_config.CustomFieldMappings != null) exportMappings = _config.CustomFieldMappings;
            }
        }

        /// <summary>
        /// Walks the cost breakdown structure from the root, resolving each level to a child of the
        /// previous result, creating missing ones, and returns the deepest. With a structure of
        /// Level then Category, a wall on Level 1 ends under root, then "Level 1", then its
        /// category group. Created groups have unit "sum" and quantity 1.
        /// </summary>
        private ComponentElement FindOrCreateParentComponent(Document document, Element element, ExternalDataSource dataSource, string numberOfComponent, bool buildLibrary, ExportResult exportResult)
        {
            ComponentElement parentComponent = _sigmaFile.RootComponent;
            GroupByParameter groupByParameter = null;
            for (int i = 0; i < _config.CostBreakdownStructure.Count; i++)
            {
                groupByParameter = _config.CostBreakdownStructure[i];
                RevitElementInfo parameterInfo = GetElementInfoFromRevitParameter(document, element, groupByParameter);
                // Undefined levels give null and are skipped. groupByParameter still ends as the
                // last configured level, and the room rule below tests it.
                if (parameterInfo == null) continue;

                ComponentSearchResult result = null;
                if (groupByParameter.ParameterType == GroupByParameterType.ContainsNumber
                    || groupByParameter.ParameterType == GroupByParameterType.RegEx
                    || groupByParameter.ParameterType == GroupByParameterType.RegExAdv)
                {
                    result = new ComponentSearchResult();
                    result.Component = null;
                    result.ParentComponent = parentComponent;

                    // Number-based levels (contains-number and both regex kinds) match against
                    // numberOfComponent. Without a number, the element goes into a group named "No
                    // " plus the cost reference parameter's text, found or created directly under
                    // the current parent.
                    if (string.IsNullOrEmpty(numberOfComponent))
                    {
                        parameterInfo.Value = string.Format("No {0}", (string.IsNullOrEmpty(_config.ObjectTypeCostReferenceParameter.ToString()) ? "number" : _config.ObjectTypeCostReferenceParameter.ToString()));
                        parameterInfo.Id = 0;
                        result.Component = _repository.FindOrCreateComponent(parameterInfo.Value, parentComponent);
                    }
                    else
                    {
                        if (groupByParameter.ParameterType == GroupByParameterType.RegEx)
                        {
                            // A RegEx value holds a pattern and a replacement separated by ';',
                            // each wrapped in one character, such as a quote, that is cut off.
                            // Group placeholders like $0 and $1 are replaced with the match, so
                            // pattern ^(\d\d) with replacement $1 on number 2110 gives 21. The
                            // whole subtree is then searched for that number or name.
                            string[] rulesparts = groupByParameter.Value.Split(';');
                            if (rulesparts.Length == 2)
                            {
                                string rule = rulesparts[0].Substring(1, rulesparts[0].Length - 2);
                                string replaceString = rulesparts[1].Substring(1, rulesparts[1].Length - 2);
                                Regex regEx = new Regex(rule);
                                Match RegExMatch = regEx.Match(numberOfComponent);
                                for (int y = 0; y < RegExMatch.Groups.Count; ++y)
                                {
                                    string groupName = regEx.GroupNameFromNumber(y);
                                    replaceString = replaceString.Replace("$" + groupName, RegExMatch.Groups[y].Value);
                                }
                                parameterInfo.Value = replaceString;
                            }

                            parameterInfo.Id = 0;
                            RecursivelyFindComponentByNumberOrText(parentComponent, parameterInfo.Value, true, ref result.Component);
                        }
                        else if (groupByParameter.ParameterType == GroupByParameterType.RegExAdv)
                        {
                            // A RegExAdv value has three parts: a parameter name used as it
                            // stands, then a wrapped pattern and a wrapped replacement. The
                            // pattern is applied to that parameter's value on the element instead
                            // of to the component number.
                            string[] rulesparts = groupByParameter.Value.Split(';');
                            if (rulesparts.Length == 3)
                            {
                                string rule = rulesparts[1].Substring(1, rulesparts[1].Length - 2);
                                string replaceString = rulesparts[2].Substring(1, rulesparts[2].Length - 2);
                                GroupByParameter paramter = new GroupByParameter(GroupByParameterType.NamedParameter);
                                paramter.Value = rulesparts[0];
                                numberOfComponent = GetElementInfoFromRevitParameter(document, element, paramter).Value;
                                Regex regEx = new Regex(rule);
                                Match RegExMatch = regEx.Match(numberOfComponent);
                                for (int y = 0; y < RegExMatch.Groups.Count; ++y)
                                {
                                    string groupName = regEx.GroupNameFromNumber(y);
                                    replaceString = replaceString.Replace("$" + groupName, RegExMatch.Groups[y].Value);
                                }
                                parameterInfo.Value = replaceString;
                            }
                            parameterInfo.Id = 0;
                            RecursivelyFindComponentByNumberOrText(parentComponent, parameterInfo.Value, true, ref result.Component);
                        }
                        else
                        {
                            // Contains-number only looks at direct children. It takes the first
                            // whose number appears inside this number, such as child "21" for
                            // number "2110", or whose name equals it ignoring case.
                            parameterInfo.Value = numberOfComponent;
                            parameterInfo.Id = 0;
                            string fixednumber = parameterInfo.Value.ToLower();
                            if (parentComponent.Components != null)
                            {
                                foreach (ComponentElement component in parentComponent.Components)
                                {
                                    if (
                                        (!string.IsNullOrEmpty(component.Number.Value) && fixednumber.Contains(component.Number.Value.ToLower()))
                                        || (string.Compare(fixednumber, component.Name.Value, StringComparison.InvariantCultureIgnoreCase) == 0))
                                    {
                                        result.Component = component;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (groupByParameter.ParameterType == GroupByParameterType.FixedText)
                {
                    // Fixed text finds or creates a child named after the configured Value as
                    // written.
                    result = new ComponentSearchResult();
                    result.Component = _repository.FindOrCreateComponent(groupByParameter.Value, parentComponent);
                    result.ParentComponent = parentComponent;
                }
                else
                {
                    // Parameter-based levels are found by name in library mode. Otherwise they are
                    // looked up first by external id under the current parent, then by name. The
                    // ?? turns a null search result into an empty one.
                    if (buildLibrary)
                    {
                        result = _repository.FindComponentByNameRecusively(parentComponent, parameterInfo.Value) ?? new ComponentSearchResult();
                    }
                    else
                    {
                        result = _repository.FindComponentByExternalId(dataSource.Id, parameterInfo.Id.ToString(), parentComponent);
                        if (result.Component == null)
                        {
                            result = _repository.FindComponentByNameRecusively(parentComponent, parameterInfo.Value) ?? new ComponentSearchResult();
                        }
                    }
                }


                // When nothing is found, a new group is created under the current parent, named
                // after the resolved value.
                if (result.Component == null)
                {
                    parentComponent = _repository.CreateComponent(parentComponent);
                    parentComponent.Name.Value = parameterInfo.Value;
                    parentComponent.Unit = "sum";
                    parentComponent.SetQuantity(1);
                    // Only parameter-based groups are linked to their Id. That link lets the
                    // external id search find them next time and lets RemoveExternalIdsForElement
                    // keep them off the deleted list. Fixed text and number-based groups get no
                    // link.
                    if (buildLibrary == false)
                    {
                        // Assign new components to this data source
                        if (groupByParameter.ParameterType != GroupByParameterType.FixedText
                        && groupByParameter.ParameterType != GroupByParameterType.ContainsNumber
                        && groupByParameter.ParameterType != GroupByParameterType.RegEx
                        && groupByParameter.ParameterType != GroupByParameterType.RegExAdv
                        && buildLibrary == false)
                            parentComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, parameterInfo.Id.ToString()));
                    }
                }
                else
                {
                    parentComponent = result.Component;
                }
            }

            // Use the Room Name/Number as a component if there are no components in the root component
            if (element is Room && (groupByParameter == null || (groupByParameter.ParameterType != GroupByParameterType.ContainsNumber &&
                                                                  groupByParameter.ParameterType != GroupByParameterType.FixedText &&
                                                                  groupByParameter.ParameterType != GroupByParameterType.RegEx &&
                                                                  groupByParameter.ParameterType != GroupByParameterType.RegExAdv)))
            {
                // A Room gets its own group below the breakdown, unless the last configured level
                // is number-based or fixed text; with no structure it always does. It is keyed
                // "Room_" plus its id, such as "Room_100", and reusing the group takes that key
                // off the deleted list.
                string roomExternalId = string.Format("Room_{0}", element.Id.IntegerValue);
                ComponentSearchResult roomComponentSearchResult = _repository.FindComponentByExternalId(dataSource, roomExternalId, _sigmaFile);

                if (roomComponentSearchResult.Component != null)
                {
                    RemoveExternalIdsForElement(exportResult, document, element, roomExternalId);
                    parentComponent = roomComponentSearchResult.Component;
                }
                else
                {
                    // We want each room to create a component as part of the structure
                    parentComponent = _repository.CreateComponent(parentComponent);
                    parentComponent.Name.Value = element.Name;
                    parentComponent.Unit = "sum";
                    parentComponent.SetQuantity(1);
                    if (buildLibrary == false)
                    {
                        parentComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, string.Format("Room_{0}", element.Id.IntegerValue)));
                    }
                }
            }

            return parentComponent;
        }

        /// <summary>
        /// Direct children are compared first, returning on the first match. With no direct match,
        /// each child's subtree is searched in turn and the descent goes on after a match, so a
        /// match in a later subtree replaces an earlier one. Whole-text mode compares number or
        /// name ignoring case, and every call in this class uses it.
        /// </summary>
        private void RecursivelyFindComponentByNumberOrText(ComponentElement parentComponent, string searchFor, bool matchWholeText, ref ComponentElement foundComponent)
        {
            if (parentComponent == null || parentComponent.Components == null) return;
            //firstly try on children
            foreach (ComponentElement child in parentComponent.Components)
            {
                if (matchWholeText)
                {
                    if (string.Compare(child.Number.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(child.Name.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        foundComponent = child;
                        return;
                    }
                }
                else
                {
                    string fixedsearchFor = searchFor.ToLower();
                    if ((!string.IsNullOrEmpty(child.Number.Value) && fixedsearchFor.Contains(child.Number.Value.ToLower())) || (string.Compare(fixedsearchFor, child.Name.Value, StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        foundComponent = child;
                        return;
                    }
                }
            }
            //secondly recursively on children
            foreach (ComponentElement child in parentComponent.Components)
                RecursivelyFindComponentByNumberOrText(child, searchFor, matchWholeText, ref foundComponent);
        }

        /// <summary>
        /// Pairs the id used as a breakdown group's external id with the text used as its name.
        /// Placeholders such as "(No Level)" use the hash of their text as id.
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
        /// Walks the whole tree depth first and records each external id of the given data source
        /// once, with the name of the first component found holding it. Ids from other sources are
        /// ignored.
        /// </summary>
        private static void FillListOfExternalIds(Dictionary<string, ExportResult.DeletedComponent> listOfExternalIds, string dataSourceId, ComponentElement sourceComponent)
        {
            foreach (ExternalDataElementItem script in sourceComponent.ExternalData)
            {
                if (script.DataSourceId == dataSourceId && !listOfExternalIds.ContainsKey(script.ExternalId))
                    listOfExternalIds.Add(script.ExternalId, new ExportResult.DeletedComponent(script.DataSourceId, script.ExternalId, sourceComponent.Name.Value));
            }
            foreach (ComponentElement component in sourceComponent.Components)
            {
                FillListOfExternalIds(listOfExternalIds, dataSourceId, component);
            }
        }
        /// <summary>
        /// Resolves one breakdown level for an element into an id and a name. Missing values become
        /// bracketed placeholders like "(No Level)". Undefined and unlisted types return null so
        /// the caller skips the level, and number-based types return an empty pair that the caller
        /// fills.
        /// </summary>
        private RevitElementInfo GetElementInfoFromRevitParameter(Document document, Element element, GroupByParameter configParameter)
        {
            switch (configParameter.ParameterType)
            {
                case GroupByParameterType.Undefined:
                    return null;
                case GroupByParameterType.Level:
                    // Stairs take their level from the "Base Level" parameter. Any other element
                    // whose level id is -1 counts as having no level.
                    if (string.Compare(element.Category.Name, "Stairs", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        Parameter baseLevel = RevitUtilities.GetParameterByName(element, "Base Level");
                        if (baseLevel == null)
                        {
                            var levelString = "(No Level)";
                            return new RevitElementInfo(levelString.GetHashCode(), levelString);
                        }

                        ElementId levelId = baseLevel.AsElementId();
                        Level l = document.GetElement(levelId) as Level;
                        if (l == null)
                        {
                            var levelString = "(No Level)";
                            return new RevitElementInfo(levelString.GetHashCode(), levelString);
                        }

                        return new RevitElementInfo(l.Id.IntegerValue, l.Name);
                    }
                    if (element.LevelId == null || element.LevelId.IntegerValue == -1)
                    {
                        var levelString = "(No Level)";
                        return new RevitElementInfo(levelString.GetHashCode(), levelString);
                    }
                    return new RevitElementInfo(element.LevelId.IntegerValue, element.Document.GetElement(element.LevelId).Name);
                case GroupByParameterType.Category:
                    if (element.Category == null)
                    {
                        var s = "(No Category)";
                        return new RevitElementInfo(s.GetHashCode(), s);
                    }
                    return new RevitElementInfo(element.Category.Id.IntegerValue, element.Category.Name);
                case GroupByParameterType.Group:
                    if (element.GroupId == null || element.GroupId == ElementId.InvalidElementId)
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
                    var familyInstance = element as FamilyInstance;
                    if (familyInstance == null || familyInstance.Symbol == null || familyInstance.Symbol.Family == null)
                    {
                        var s = "(No Family)";
                        return new RevitElementInfo(s.GetHashCode(), s);
                    }
                    return new RevitElementInfo(familyInstance.Symbol.Family.Id.IntegerValue, familyInstance.Symbol.Family.Name);
                // Named parameters are read from the instance, then from the type. Numeric ones
                // get their unit appended so that different sizes form different groups, so 2.5
                // with unit "m" gives "2.5 m".
                case GroupByParameterType.NamedParameter:
                    string parameterName = configParameter.Value;
                    Parameter parameter = RevitUtilities.GetParameterByName(element.Parameters, parameterName);
                    if (parameter == null)
                    {
                        ElementType objType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                        if (objType == null)
                        {
                            var param = string.Format("(No {0})", parameterName);
                            return new RevitElementInfo(param.GetHashCode(), param);
                        }

                        parameter = RevitUtilities.GetParameterByName(objType.Parameters, parameterName);
                        if (parameter == null)
                        {
                            var param = string.Format("(No {0})", parameterName);
                            return new RevitElementInfo(param.GetHashCode(), param);
                        }

                    }

                    string parameterValue = GetParameterValue(element, parameter);

                    //if element has a length, add it to the value to avoid non differentiating elements
                    if (parameter.StorageType == StorageType.Double)
                    {
                        var unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(parameter));
                        if (_config.UnitTranslations.ContainsKey(unit)) unit = _config.UnitTranslations[unit];
                        parameterValue = string.Format("{0} {1}", parameterValue, unit);
                    }

                    // An empty result falls back to "(No " plus the parameter name and a closing
                    // bracket.
                    if (string.IsNullOrEmpty(parameterValue)) parameterValue = string.Format("(No {0})", parameterName);

                    return new RevitElementInfo(parameterValue.GetHashCode(), parameterValue);
                // Surrounding spaces and one quote at each end are removed, so a quoted Site gives
                // Site.
                case GroupByParameterType.FixedText:
                    string fixedtext = configParameter.Value.Trim();
                    if (fixedtext.StartsWith("\"")) fixedtext = fixedtext.Substring(1, fixedtext.Length - 1);
                    if (fixedtext.EndsWith("\"")) fixedtext = fixedtext.Substring(0, fixedtext.Length - 1);
                    fixedtext = fixedtext.Trim();
                    return new RevitElementInfo(fixedtext.GetHashCode(), fixedtext);
                case GroupByParameterType.ContainsNumber:
                case GroupByParameterType.RegEx:
                case GroupByParameterType.RegExAdv:
                    return new RevitElementInfo(0, null);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Loads the given file into _sigmaFile, replacing what Export held, then removes each
        /// listed component from its parent by data source and external id, and saves the file
        /// back. Entries that are not found, or have no parent, are left alone.
        /// </summary>
        internal void DeleteComponentsFromSigmaFile(Dictionary<string, ExportResult.DeletedComponent> deletedComponents, string sigmaFileName)
        {
            XmlFileDataProvider provider = new XmlFileDataProvider(sigmaFileName);
            _sigmaFile = _repository.Load(provider);

            foreach (ExportResult.DeletedComponent deletedComponent in deletedComponents.Values)
            {
                ComponentSearchResult result = _repository.FindComponentByExternalId(deletedComponent.DataSourceId, deletedComponent.ExternalId, _sigmaFile);
                if (result != null && result.ParentComponent != null)
                {
                    result.ParentComponent.Components.Remove(result.Component);
                }

            }
            _repository.Save(provider, _sigmaFile);
        }
    }
}
