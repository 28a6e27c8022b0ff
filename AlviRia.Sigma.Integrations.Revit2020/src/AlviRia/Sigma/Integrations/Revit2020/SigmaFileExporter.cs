/*
 * Exports the elements of the active Revit document into a Sigma cost file, either as a project
 * file or as a project library. Export loads the target file if it exists, or else a template or
 * the default file. It then finds or creates the external data source that identifies this
 * document, collects elements through category filters, and turns each mappable element into a
 * component under a parent chain built from the cost breakdown structure. Components point back to
 * elements through external data items keyed by element id. Ids that were linked before the run
 * start in the result's deleted list and are removed as their elements are seen again, leaving the
 * unmatched ones in the form DeleteComponentsFromSigmaFile takes. Custom fields come from the
 * shared exportMappings dictionary, which is rebuilt or replaced for each element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AlviRia.Sigma.Model;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2020.ImportElement;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Text.RegularExpressions;
using AlviRia.Sigma.Model.Common;

namespace AlviRia.Sigma.Integrations.Revit2020
{
    /// <summary>
    /// Keeps one SigmaFile in memory from construction until Export or
    /// DeleteComponentsFromSigmaFile saves it, so an instance carries state between calls.
    /// exportMappings also lives across every element of a run and can grow or shrink between
    /// elements.
    /// </summary>
    public class SigmaFileExporter
    {
        /// <summary>
        /// Provider type written into new data sources and used by Export to match an existing data
        /// source to this document. Both depend on it, so changing the value makes files written
        /// with the old value stop matching.
        /// </summary>
        public static string RevitExternalDataProviderTypeName = "Autodesk Revit";

        /// <summary>
        /// Creates, loads, searches and saves the file. The same instance also holds SortBy, which
        /// is set just before saving.
        /// </summary>
        SigmaFileRepository _repository;
        /// <summary>
        /// Starts as the repository's default file. Export replaces it when the target or template
        /// exists, and DeleteComponentsFromSigmaFile replaces it with a fresh load.
        /// </summary>
        SigmaFile _sigmaFile = null;
        /// <summary>
        /// Target path for both load and save. When a library is built it is switched to the
        /// configuration's library file name.
        /// </summary>
        string _sigmaFileName = null;

        /// <summary>
        /// Export settings read throughout the run: categories, cost breakdown structure, parameter
        /// mappings, unit translations and logging flags.
        /// </summary>
        ExportConfiguration.ExportConfiguration _config ;

         /// <summary>
         /// Null until Export fills it from RevitUtilities after retrieving the project parameters.
         /// SetExportMappings iterates it when all parameters are exported, so it must only run
         /// after that point, which holds inside Export's element loop.
         /// </summary>
         List<string> projectParameters;
        /// <summary>
        /// Mapping values that SetComponentCustomFields resolves from FamilyInstance members
        /// instead of Revit parameters. They are ignored for any other element type.
        /// </summary>
        List<string> familyInstanceParameters = new List<string> () { "Family", "Room", "FromRoom", "ToRoom" };

        /// <summary>
        /// Pseudo-parameter names that SetComponentCustomFields resolves from element properties
        /// such as LevelId, the type id, phases, category and direction. They are added as mappings
        /// when all parameters are exported.
        /// </summary>
        List<string> standardParameters = new List<string>() { "Level", "ObjectType", "PhaseCreated", "PhaseDemolished", "Category", "Direction" };

        //Dictionary<string,string> to handle duplicate setParameters which in C# and calling method calls "System.ArgumentException occurred: An item with the same key has already being added"

        Dictionary<string, string> exportMappings = new Dictionary<string, string>();
   
        /// <summary>
        /// When buildLibrary is true, the configuration's cost breakdown structure is set up for a
        /// project library, the default file is marked as a library file, and the library file name
        /// becomes the target. Export later takes library mode from the file type, not from this
        /// flag.
        /// </summary>
        public SigmaFileExporter(ExportConfiguration.ExportConfiguration config,bool buildLibrary)
        {
            _repository = new SigmaFileRepository();
            _sigmaFile = _repository.CreateDefaultSigmaFile();
            _sigmaFileName = config.SigmaFileName;
            _config = config;

            // The file type set here only affects the default file. If Export loads an existing
            // target, the loaded file's own type decides the mode.
            if (buildLibrary)
            {
                ImportExportFormUtils.SetCostBreakdownStructureForProjectLibrary(_config);

                _sigmaFile.FileType = AlviRia.Sigma.Data.SigmaFileFileType.ProjectLibraryFile;
                _sigmaFileName = _config.LibraryFileName;
            }
        }

        /// <summary>
        /// Writes name of element property to file
        /// </summary>
        /// <param name="name">Reference name for element property</param>
        /// <param name="elementProperty">Property of element - null for no property</param>
        /// <param name="sw">Writer to write information to</param>
        void WriteElementPropertyName(string name, Autodesk.Revit.DB.Element elementProperty, StreamWriter sw)
        {
            // Produces lines such as "DesignOption: null" or "DesignOption: Option 1" in the
            // detailed log.
            if (elementProperty == null)
                sw.WriteLine(String.Format("{0}: null", name));
            else
                sw.WriteLine(String.Format("{0}: {1}", name, elementProperty.Name));
        }

        /// <summary>
        /// Writes the ElementId's string form, so the detailed log shows the raw id rather than the
        /// name of the referenced element.
        /// </summary>
        void WriteElementPropertyName(string name, Autodesk.Revit.DB.ElementId elementProperty, StreamWriter sw)
        {
            if (elementProperty == null)
                sw.WriteLine(String.Format("{0}: null", name));
            else
                sw.WriteLine(String.Format("{0}: {1}", name, elementProperty));
        }

        /// <summary>
        /// Writes details of element to output writer
        /// </summary>
        /// <param name="element">Element to write</param>
        /// <param name="log">Output writer to write to</param>
        void WriteRevitElement(Autodesk.Revit.DB.Element element, StreamWriter log, StreamWriter detailedLog)
        {
            // Only the summary writer is tested; the detailed writer is used without a check.
            // Export opens both writers of each pair under the same flag, so they are either both
            // null or both open.
            if (log != null)
            {
                detailedLog.WriteLine();

                string name;
                // Reading Name or Category can throw for some elements, so each read falls back to
                // "?" and the log line is still written.
                try
                {
                    name = element.Name;
                }
                catch { name = "?"; }

                string category;
                try
                {
                    category = element.Category == null ? "" : element.Category.Name;
                }
                catch { category = "?"; }

                // One tab-separated row per element, in the column order of the header line Export
                // writes when it opens the log.
                log.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}", name, category, element.GetType().FullName, element.Id.IntegerValue));

                // The header is underlined with dashes of the same length as the header text.
                string objectHeader = String.Format("{0} (Category: {1} - Type: {2})", name, category, element.GetType().FullName);
                detailedLog.WriteLine(objectHeader);
                for (int i = 0; i < objectHeader.Length; i++)
                    detailedLog.Write("-");
                detailedLog.WriteLine();

                // Null when the element has no type, for example when GetTypeId gives an invalid
                // id. The ObjectType section below is then skipped.
                ElementType objectType = element.Document.GetElement(element.GetTypeId()) as ElementType;

                detailedLog.WriteLine(String.Format("Id: {0}", element.Id.IntegerValue.ToString()));
                this.WriteElementPropertyName("DesignOption", element.DesignOption, detailedLog);
                this.WriteElementPropertyName("Group", element.GroupId, detailedLog);
                this.WriteElementPropertyName("Level", element.LevelId, detailedLog);
                this.WriteElementPropertyName("ObjectType", objectType, detailedLog);
                this.WriteElementPropertyName("PhaseCreated", element.CreatedPhaseId, detailedLog);
                this.WriteElementPropertyName("PhaseDemolished", element.DemolishedPhaseId, detailedLog);

                detailedLog.WriteLine();

                // Parameters without a Definition have no name to print and are skipped in each of
                // the three parameter loops.
                foreach (Parameter parameter in element.Parameters)
                {
                    if (parameter.Definition == null)
                        continue;

                    string parameter_name = parameter.Definition.Name;
                    string parameter_value = RevitUtilities.GetParameterValue(parameter);
                    string parameter_unit;
                    try
                    {
                        // DisplayUnitType can throw for parameters that have no display unit, so
                        // the unit falls back to "?" instead of ending the log.
                        parameter_unit = parameter.DisplayUnitType.ToString();
                    }
                    catch { parameter_unit = "?"; }
                    string parameter_type = parameter.Definition.ParameterType.ToString();

                    detailedLog.WriteLine(String.Format("{0}: {1} (unit:{2}; type:{3})", parameter_name, parameter_value, parameter_unit, parameter_type));
                }

                // Type parameters are printed indented under their own heading, without the
                // parameter type that the instance list shows.
                if (objectType != null)
                {
                    detailedLog.WriteLine();
                    detailedLog.WriteLine("    ObjectType parameters");
                    detailedLog.WriteLine("    ---------------------");
                    detailedLog.WriteLine("    Name: " + objectType.Name);

                    foreach (Parameter parameter in objectType.Parameters)
                    {
                        if (parameter.Definition == null)
                            continue;

                        string parameter_name = parameter.Definition.Name;
                        string parameter_value = RevitUtilities.GetParameterValue(parameter);
                        string parameter_unit;
                        try
                        {
                            parameter_unit = parameter.DisplayUnitType.ToString();
                        }
                        catch { parameter_unit = "?"; }

                        detailedLog.WriteLine(String.Format("    {0}: {1} ({2})", parameter_name, parameter_value, parameter_unit));
                    }
                }

                // Lists the category's id, name and subcategory names. Elements without a category
                // skip this block.
                if (element.Category != null)
                {
                    detailedLog.WriteLine();
                    detailedLog.WriteLine("    Category parameters");
                    detailedLog.WriteLine("    -------------------");
                    detailedLog.WriteLine("    Id: " + element.Category.Id);
                    detailedLog.WriteLine("    Name: " + element.Category.Name);
                    detailedLog.WriteLine("    Subcategories:");

                    foreach (Category category2 in element.Category.SubCategories)
                    {
                        detailedLog.WriteLine(String.Format("    {0}", category2.Name));
                    }
                }

                // Only family instances have a FamilySymbol. For these, units come from
                // RevitUtilities.GetDisplayUnitTypeForParameter, and any exception from it is
                // caught as "?".
                FamilyInstance fi = element as FamilyInstance;
                if (fi != null)
                {
                    FamilySymbol fs = fi.Symbol;
                    if (fs != null)
                    {
                        detailedLog.WriteLine();
                        detailedLog.WriteLine("    FamilySymbol parameters");
                        detailedLog.WriteLine("    -----------------------");
                        detailedLog.WriteLine("    Id: " + fs.Id);
                        detailedLog.WriteLine("    Name: " + fs.Name);

                        foreach (Parameter parameter in fs.Parameters)
                        {
                            if (parameter.Definition == null)
                                continue;

                            string parameter_name = parameter.Definition.Name;
                            string parameter_value = RevitUtilities.GetParameterValue(parameter);

                            string parameter_unit = "";
                            try
                            {
                                parameter_unit = RevitUtilities.GetDisplayUnitTypeForParameter(parameter).ToString();
                            }
                            catch (System.Exception)
                            {
                                parameter_unit = "?";
                            }

                            detailedLog.WriteLine(String.Format("    {0}: {1} ({2})", parameter_name, parameter_value, parameter_unit));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the whole export and returns the result holding the external ids that were linked
        /// before the run and matched no element in it. It throws when commandData or progressBar
        /// is null, or when no category is chosen and ExportAllCategories is off. guid identifies
        /// the document. It is passed by reference on to the extensible storage lookup.
        /// </summary>
        internal ExportResult Export(ref Guid guid, ExternalCommandData commandData, ProgressBarForm progressBar)
        {
            if (commandData == null)
                throw new ArgumentNullException("commandData");

            if (progressBar == null)
                throw new ArgumentNullException("progressBar");

            if (_config.Categories.Count == 0 && !_config.ExportAllCategories)
                throw new ArgumentException("No categories selected to export");

            ExportResult exportResult = new ExportResult();

            // The same provider that points at the target file is used for the final Save.
            AlviRia.Sigma.Data.XmlFileDataProvider dataProvider = new AlviRia.Sigma.Data.XmlFileDataProvider(_sigmaFileName);
            Autodesk.Revit.DB.Document document = commandData.Application.ActiveUIDocument.Document;
            // Project parameters are fetched before any element is processed because
            // SetExportMappings reads projectParameters for every element.
            RevitUtilities.RetrieveProjectParameters(document);
            projectParameters = RevitUtilities.AllProjectParameters;

            // File already exists so we need to update it.
            // Search for Revit file and its objects.

            AlviRia.Sigma.Data.ExternalDataSource dataSource = null;



            // Three sources for the file: the existing target with its data source looked up, a
            // template when the target is missing and a template is configured and present, or the
            // default file from the constructor with no data source.
            if (System.IO.File.Exists(_sigmaFileName))
            {
                // Lookups only run when Load returned a file. The result of Load replaces the
                // default file in both cases.
                _sigmaFile = _repository.Load(dataProvider);
                if (_sigmaFile != null)
                {
                    // Lookup order is the guid in braces such as "{…}", then the project number,
                    // then the document path under the current provider type, and finally the path
                    // under the older "Autodesk Revit 9.1" provider type.
                    dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "guid", String.Format("{{{0}}}", guid.ToString()), _sigmaFile);
                    if (dataSource == null)
                    {
                        dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "projectnumber", commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number, _sigmaFile);
                        if (dataSource == null)
                        {
                            dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "path", commandData.Application.ActiveUIDocument.Document.PathName, _sigmaFile);

                            // For backward compatibility. Second version of RevitUtilities.GetExternalIdForDocument() method returned projectInformation.Document
                            // as a key and it is not incorrect
                            if (dataSource == null)
                                dataSource = _repository.FindExternalDataSourceByTypeAndProperty("Autodesk Revit 9.1", "path", document.PathName, _sigmaFile);
                        }

                        // A data source found by any fallback gets its Name overwritten with the
                        // braced guid. The same data source is then found by the guid lookup on
                        // the next export.
                        if (dataSource != null)
                        {
                            // This needs to be done for backwards compatilibity - where the nameproperty used to store the Revit external ID instead of
                            // the Guid in later versions.
                            dataSource.Name = String.Format("{{{0}}}", guid.ToString());
                        }
                    }

                }
            }
            else if (_config.UseTemplateFile && !string.IsNullOrEmpty(_config.TemplateFileName) && System.IO.File.Exists(_config.TemplateFileName))
            {
                //creating sigma file from template
                AlviRia.Sigma.Data.XmlFileDataProvider templateDataProvider = new AlviRia.Sigma.Data.XmlFileDataProvider(_config.TemplateFileName);
                // The template's content becomes the new file. Because it is saved to
                // _sigmaFileName, the template file itself is not modified.
                _sigmaFile = _repository.Load(templateDataProvider);
            }

            // Remembered before dataSource is assigned. Per-element removal from the deleted list
            // runs only when the data source existed, because a new one has no earlier links.
            bool isNewDataSource = dataSource == null;
            if (dataSource == null)
            {
                // Document not found, so we will from scratch.
                dataSource = new AlviRia.Sigma.Data.ExternalDataSource();
                // Picks the first free id. If "Revit_1" and "Revit_2" already exist, the loop ends
                // with counter 3 and the id "Revit_3".
                int counter = 0;

                // Find a valid Id.
                do
                {
                    counter++;
                    dataSource.Id = String.Format("Revit_{0}", counter);
                }
                while (_repository.FindExternalDataSourceById(dataSource.Id, _sigmaFile) != null);

                dataSource.Name = String.Format("{{{0}}}", guid.ToString());
                dataSource.Provider.Type = RevitExternalDataProviderTypeName;

                // Project number and path are stored so the fallback lookups above can find this
                // data source on later exports.
                dataSource.Provider.SetPropertyValue("projectnumber", document.ProjectInformation.Number);
                dataSource.Provider.SetPropertyValue("path", document.PathName);

                // Attaching the data source to the project data before any component links to it
                // means the saved file contains the source of every external data item.
                _sigmaFile.ProjectData.ExternalDataSources.Add(dataSource);

            }
            else
            {
                //fill exportResult.DeletedComponents
                FillListOfExternalIds(exportResult.ExternalIdListOfDeletedComponents, dataSource.Id, _sigmaFile.RootComponent);
            }

            // Creating the target folder up front lets both the log writers and the final Save
            // write into it.
            FileInfo fi = new FileInfo(_sigmaFileName);
            fi.Directory.Create();

            StreamWriter log = null;
            StreamWriter logNonExportedObjects = null;

            StreamWriter logDetailed = null;
            StreamWriter logNonExportedObjectsDetailed = null;

            try
            {
                
                if(_config.LogExportedObjects)
                {
                    // Log names replace the target's extension. For a target "Proj.xml" in folder
                    // D the files are D\Proj.ExportedObjects.txt and
                    // D\Proj.ExportedObjectsDetailed.txt.
                    log = new StreamWriter(String.Format("{0}\\{1}.ExportedObjects.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
                    log.WriteLine("Name\tCategory\tType\tId");

                    logDetailed = new StreamWriter(String.Format("{0}\\{1}.ExportedObjectsDetailed.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
                }

                if (_config.LogNonExportedObjects)
                {
                    logNonExportedObjects = new StreamWriter(String.Format("{0}\\{1}.NonExportedObjects.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
                    logNonExportedObjects.WriteLine("Name\tCategory\tType\tId");

                    logNonExportedObjectsDetailed = new StreamWriter(String.Format("{0}\\{1}.NonExportedObjectsDetailed.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
                }

                _config.SetIsPresentFlag(true);

                // guid is passed by reference to the extensible storage call together with the
                // document.
                ExportConfigurationData exportConfigurationData = new ExportConfigurationData(document,
                                                                SigmaRevitToolsApplication.ExtensibleStorage(ref guid, document));

                // Collect elements.
                IList<ElementCategoryFilter> elementCategoryFilters = new List<ElementCategoryFilter>();
                // With ExportAllCategories the filters come from the model. Otherwise each
                // configured category adds one filter.
                if (_config.ExportAllCategories)
                {
                    exportConfigurationData.PopulateFiltersFromModel(elementCategoryFilters);
                }
                else
                {
                    foreach (KeyValuePair<int, ExportCategory> category in _config.Categories)
                    {
                        // A category contributes a filter once any of its object types is marked
                        // for export. The break stops after the first such type, so no category is
                        // added twice.
                        foreach (KeyValuePair<int, ExportObjectType> objectType in category.Value.ObjectTypes)
                        {
                            if (objectType.Value.Export)
                            {
                                ElementId elementId = new ElementId(category.Value.Id);
                                if (elementId != null)
                                {
                                    elementCategoryFilters.Add(new ElementCategoryFilter(elementId));
                                    break;
                                }
                            }
                        }
                    }
                }

                // The category filters are combined with OR. When the list is empty, no filter is
                // applied and the collector returns every non-type element.
                ElementFilter filter = null;
                if (elementCategoryFilters.Count > 0)
                    filter = new LogicalOrFilter(elementCategoryFilters.ToList<ElementFilter>());

                FilteredElementCollector collector = new FilteredElementCollector(document);
                if (filter != null)
                    collector.WherePasses(filter);


                // Excludes element types, so only placed instances reach the export loop.
                collector.WhereElementIsNotElementType();


                // Base number for each component.
                int maxValue = collector.Count<Element>();

                // Text on the progress bar.
                string text = "Exporting {0} elements to Sigma...";

                // Library mode follows the file type, so a target that was loaded as a library
                // file is exported as a library even when the constructor flag was false.
                bool buildLibrary = false;

                if (_sigmaFile.FileType == AlviRia.Sigma.Data.SigmaFileFileType.ProjectLibraryFile)
                {
                    text = "Exporting {0} element types to Project Library...";
                    buildLibrary = true;
                }

                // The maximum equals the element count, and the loop increments once per element,
                // including skipped ones.
                progressBar.Maximum = maxValue;
                progressBar.Text = String.Format(text, maxValue.ToString());

                // Set title of Sigma component to name of file.
                if (document.Title != null)
                    _sigmaFile.RootComponent.Name.Value = document.Title.Replace(".rvt", "");

                // When an operation parameter is configured, the Operation column is switched on
                // in the contents sheet. Missing settings objects are created on the way so the
                // assignment cannot meet null.
                if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
                {
                    if (_sigmaFile.ProjectSettings == null)
                        _sigmaFile.ProjectSettings = new ProjectSettings();

                    if (_sigmaFile.ProjectSettings.ContentsSheet == null)
                        _sigmaFile.ProjectSettings.ContentsSheet = new ContentsSheet();

                    if (_sigmaFile.ProjectSettings.ContentsSheet.Columns == null)
                        _sigmaFile.ProjectSettings.ContentsSheet.Columns = new ColumnState();

                    _sigmaFile.ProjectSettings.ContentsSheet.Columns.Operation = Check.Default;
                    _sigmaFile.ProjectSettings.ContentsSheet.Columns.OperationSpecified = true;
                }

                // Clear all quantities if "Itemize the object types" does not checked
                if (!_config.AllObjectTypesItemized)
                {
                    // Clearing the quantities linked to this data source before the loop lets the
                    // merge steps below rebuild totals from zero instead of adding onto the last
                    // export.
                    _repository.ClearValuesForDataSource(dataSource.Id, _sigmaFile.RootComponent);
                }

                // The configured ItemizeElements flag only reaches the element factory when no
                // categories are configured. Otherwise false is passed, and the factory decides
                // each element's Itemize.
                bool itemize = _config.Categories.Count == 0 ? _config.ItemizeElements : false;    // if no categories selected

                // Iterate through all elements 
                foreach (Element element in collector.ToElements())
                {
                    // Incremented before the null check so that skipped elements still advance the
                    // bar toward its maximum.
                    progressBar.IncrementValue();

                    if (element == null)
                        continue;

                    // A null result means no usable mapping. The element is then only written to
                    // the non-exported logs.
                    IRevitImportElement importElement = ElementFactory.GetImportElement(element, _config, exportConfigurationData, itemize, buildLibrary);

                    if (importElement == null)
                    {
                        // This element has no usable mappings.

                        this.WriteRevitElement(element, logNonExportedObjects, logNonExportedObjectsDetailed);
                        continue;
                    }
                    else
                    {
                        // We have a usable mapping
                        this.WriteRevitElement(element, log, logDetailed);
                    }

                    // The element's integer id as text is the external id that links the element
                    // to its component on later exports.
                    string elementInternalId = element.Id.IntegerValue.ToString();  //Id of the element is a unique identifier.

                    // Search for element in the Sigma file. We need to search for
                    // the element in the Sigma XML file on every iteration, because
                    // we are creating and adding elements to that file on the fly,
                    // i.e. as we iterate through the Revit document object collection.
                    ComponentSearchResult csr = _repository.FindComponentByExternalId(dataSource, elementInternalId, _sigmaFile);
                    // existingComponent holds true when the search found no component linked to
                    // this element, meaning the element is new to the file. Every later test of it
                    // is written with that meaning.
                    bool existingComponent = csr.Component == null;
                    ComponentElement newComponent = null;
                    // Quantity will be inserted as a formula: quantity is a reference to the component with the ObjectId stored as external data
                    // for the project. Therefore we need to build component on any case and recalculate quantity in case we have material as
                    // a child component
                    if (importElement.Itemize)
                    {
                        
                        if (existingComponent)
                        {
                            newComponent = _repository.CreateComponent();
                            newComponent.SetQuantity(0);
                        }
                        else
                        {
                            newComponent = csr.Component;
                        }

                    }
                    else
                    {
                        // if element not itemized then we find 
                        // if total unit completion = 0, then existing value is 0 for parent
                        newComponent = _repository.CreateComponent();
                        newComponent.SetQuantity(0);
                    }


                    // A name already stored on a reused component is put back after
                    // PopulateSigmaComponent, so re-exporting never renames it. A new component
                    // has no name and keeps the populated one.
                    string existingName = newComponent.Name.Value == null ? "" : newComponent.Name.Value;


                    // Update Sigma component with Element data (Name, Unit, Quantity, etc.)
                    importElement.PopulateSigmaComponent(newComponent, document, _config, buildLibrary);
                    if (existingName.Length > 0)
                    {
                        newComponent.Name.Value = existingName;
                    }

                    // Maps a unit text to its configured replacement, for example a Revit unit
                    // name to the text used in the cost file.
                    if(newComponent.Unit!=null && this._config.UnitTranslations.ContainsKey(newComponent.Unit))
                    {
                        newComponent.Unit = _config.UnitTranslations[newComponent.Unit];
                    }
                    // Elements outside any active design option set, or in the primary option,
                    // count. Elements in secondary options are skipped like those without
                    // quantity.
                    bool IsPrimaryDesignOption = (element.DesignOption == null || element.DesignOption.IsPrimary); // DesignOption is null if no DesignOptionSet is caurrently active
                    // Don't include elements without a quantity.
                    if ((newComponent.GetRegulatedQuantity() != 0 || newComponent.HasFormula)
                        && IsPrimaryDesignOption)
                    {

                        // Re-check unit if it need to be translated

                        if (newComponent.Unit != null && this._config.UnitTranslations.ContainsKey(newComponent.Unit))
                        {
                            newComponent.Unit = _config.UnitTranslations[newComponent.Unit];
                        }


                        // Fill cost code
                        if (_config.ElementCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
                            newComponent.Number.Value = RevitUtilities.GetParameterValueFromElementOrType(element, _config.ElementCostReferenceParameter);

                        // Fill cost code
                        if (string.IsNullOrEmpty(newComponent.Number.Value) && _config.ObjectTypeCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
                            newComponent.Number.Value = RevitUtilities.GetParameterValueFromElementOrType(element, _config.ObjectTypeCostReferenceParameter);

                        // Fill category
                        if (_config.CategoryParameter.ParameterType != GroupByParameterType.Undefined)
                            newComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(element, _config.CategoryParameter);

                        // Fill operation
                        if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
                            newComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(element, _config.OperationParameter);

                        // Unnamed components fall back to the category in brackets, such as
                        // "(Walls)". Without a category the name stays empty.
                        if (string.IsNullOrEmpty(newComponent.Name.Value))
                        {
                            if(element.Category != null)
                                newComponent.Name.Value = String.Format("({0})", element.Category.Name);
                        }

                        // Find or create parent
                        ComponentElement parentComponent = FindOrCreateParentComponent(document, element, dataSource, newComponent.Number.Value, buildLibrary, exportResult);
                        // Holds the regulated quantity before a merge. The material step uses it
                        // to weight the old material share against the new one.
                        double oldComponentQuantity = 0;
                        // A previously linked, non-itemized component whose unit no longer
                        // matches, compared without case so "m2" equals "M2", loses its link to
                        // this element. The element is then placed by name and unit like a new
                        // one.
                        if (!importElement.Itemize && csr.ParentComponent != null && string.Compare(newComponent.Unit, csr.Component.Unit, true) != 0)
                        {   //incorrect unit of measure. Should be deleted and recreated
                            csr.Component.ExternalData.Remove(new ExternalDataElementItem(dataSource.Id, elementInternalId));
                            csr.ParentComponent = null;
                        }
                        // The first branch handles itemized elements and elements still linked to
                        // a component. The second merges by name and unit under the parent.
                        if (importElement.Itemize || (csr.ParentComponent != null))
                        {
                            // If itemize, put each element in a group as a new component
                            if (existingComponent)
                            {
                                _repository.AddComponentToParent(newComponent, parentComponent);
                            }

                            // Custom fields are written fully only for itemized or new components.
                            // A link to the element is added only when the component is new and a
                            // project file is built.
                            if (importElement.Itemize || existingComponent)
                            {
                                SetComponentCustomFields(element, newComponent);

                                if (existingComponent && !buildLibrary)
                                {
                                    newComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, elementInternalId));
                                }
                            }
                            else
                            {
                                /*we need to update component quantity in existed object */

                                ComponentElement existingComponent2 = csr.Component;
                              
                                if (!buildLibrary)
                                {
                                    oldComponentQuantity = existingComponent2.GetRegulatedQuantity();
                                    existingComponent2.SetQuantity(existingComponent2.QuantityUnregulated + newComponent.QuantityUnregulated);
                                }

                                // The merge also reconciles custom fields, and the linked
                                // component then replaces the temporary one for the steps below.
                                UpdateCustomFields(element, existingComponent2);

                                newComponent = existingComponent2;
                            }



                        }
                        else
                        {
                            // Find existing component in relevant group                            
                            
                            ComponentElement existingComponent2 = _repository.FindComponentByName(parentComponent, newComponent.Name.Value, newComponent.Unit);
                            // A component with the same name and unit under the parent takes this
                            // element's quantity. Otherwise the new component is added and gets
                            // its custom fields.
                            if (existingComponent2 == null)
                            {
                                // Add to group if not yet present.
                                _repository.AddComponentToParent(newComponent, parentComponent);

                                SetComponentCustomFields(element, newComponent);


                            }
                            else
                            {
                                // Add quantity to existing one.
                                if (!buildLibrary)
                                {
                                    oldComponentQuantity = existingComponent2.GetRegulatedQuantity();
                                    existingComponent2.SetQuantity(existingComponent2.QuantityUnregulated + newComponent.QuantityUnregulated);
                                }
                                UpdateCustomFields(element, existingComponent2);
                                newComponent = existingComponent2;

                            }

                            // Add external IDs
                            if (!buildLibrary)
                            {
                                // Each element merged into the component adds its own link. One
                                // component can therefore carry the ids of several elements, and
                                // each of them can leave the deleted list later.
                                newComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, elementInternalId));

                            }

                        }

                        // Update unit price if necessary
                        if (_config.UpdateCostPrice)
                        {
                            // The "Cost" parameter is parsed with the current culture. Text that
                            // fails to parse leaves 0, which then becomes the unit price.
                            string strCost = RevitUtilities.GetParameterValueFromElementOrType(element, new GroupByParameter(GroupByParameterType.NamedParameter, "Cost"));
                            double cost = 0;
                            Double.TryParse(strCost, out cost);

                            newComponent.UnitPrice = cost;
                        }

                        // Build material components
                        if (!buildLibrary)
                        {
                            RevitMaterialCollection materials = new RevitMaterialCollection();
                            // With false, only non-paint materials are returned. Each material
                            // needs an entry in the object type's material configuration that is
                            // marked for export with a quantity field set.
                            foreach (ElementId materialId in element.GetMaterialIds(false))
                            {
                                Material material = document.GetElement(materialId) as Material;
                                if (material != null)
                                {

                                    // Find corresponding configuration
                                    ExportMaterial matConfiguration = importElement.ObjectType.Materials[material.Id.IntegerValue];

                                    // Find the child component
                                    if (matConfiguration == null || !matConfiguration.Export || matConfiguration.ExportQuantityField == ExportMaterialQuantityFields.Undefined)
                                    {
                                        // Material not present or not needed to export
                                        continue;
                                    }

                                    // Material children are matched by the name "Material: <name>"
                                    // under the component, so a second run updates the same child
                                    // instead of adding another.
                                    string materialComponentName = string.Format("Material: {0}", material.Name);

                                    ComponentElement materialComponent = null;

                                    if (newComponent.Components != null)
                                    {
                                        foreach (ComponentElement child2 in newComponent.Components)
                                        {
                                            if (child2.Name.Value == materialComponentName)
                                            {
                                                materialComponent = child2;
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

                                    // Update material quantity
                                    double quantityValue = 0;
                                    // The unit is the document's display unit for area or volume
                                    // unless the configuration names one. The raw Revit quantity
                                    // is converted to that unit before it is stored.
                                    switch (matConfiguration.ExportQuantityField)
                                    {
                                        case ExportMaterialQuantityFields.Area:
                                            {
                                                DisplayUnitType unitType;
                                                if (matConfiguration.ExportUnit == ExportUnits.Default)
                                                    unitType = document.GetUnits().GetFormatOptions(UnitType.UT_Area).DisplayUnits;
                                                else
                                                    unitType = RevitUtilities.GetRevitDisplayUnitType(matConfiguration.ExportUnit);

                                                materialComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(unitType);

                                                if (materialComponent.Unit != null && this._config.UnitTranslations.ContainsKey(materialComponent.Unit))
                                                {
                                                    materialComponent.Unit = _config.UnitTranslations[materialComponent.Unit];
                                                }

                                                quantityValue = element.GetMaterialArea(materialId, false);

                                                quantityValue = Calculator.ConvertRevitQuantityToRealQuantity(quantityValue, unitType);
                                                break;
                                            }
                                        case ExportMaterialQuantityFields.Volume:
                                            {
                                                DisplayUnitType unitType;
                                                if (matConfiguration.ExportUnit == ExportUnits.Default)
                                                    unitType = document.GetUnits().GetFormatOptions(UnitType.UT_Volume).DisplayUnits;
                                                else
                                                    unitType = RevitUtilities.GetRevitDisplayUnitType(matConfiguration.ExportUnit);

                                                materialComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(unitType);

                                                if (materialComponent.Unit != null && this._config.UnitTranslations.ContainsKey(materialComponent.Unit))
                                                {
                                                    materialComponent.Unit = _config.UnitTranslations[materialComponent.Unit];
                                                }

                                                quantityValue = element.GetMaterialVolume(materialId);

                                                quantityValue = Calculator.ConvertRevitQuantityToRealQuantity(quantityValue, unitType);
                                                break;
                                            }
                                        default:
                                            // Any other quantity field throws. The finally block
                                            // still closes the logs, and the file is not saved for
                                            // that run.
                                            throw new ApplicationException("Unknown export materials enum value");
                                    }
                                    // The material quantity is stored per unit of the parent.
                                    // Itemized example: volume 2.4 for a parent of 12 gives 0.2.
                                    // Merged example: old parent 10 with 0.2 per unit plus a new
                                    // 1.0 under a parent now at 14 gives (2 + 1) / 14.
                                    if (importElement.Itemize)
                                        materialComponent.SetQuantity(quantityValue / newComponent.GetRegulatedQuantity());
                                    else
                                        materialComponent.SetQuantity((oldComponentQuantity * materialComponent.GetRegulatedQuantity() + quantityValue) / newComponent.GetRegulatedQuantity());
                                    // The material's Keynote parameter becomes the material
                                    // component's number.
                                    materialComponent.Number.Value = RevitUtilities.GetParameterValue(material.Parameters, "Keynote");

                                }
                            }

                        }
                        // Add adjacent surface elements
                        if (!buildLibrary)
                        {

                            // Adjacent element id 1 builds wall coverings and id 2 builds floor
                            // coverings, both only for rooms. Other ids fall through the switch
                            // without effect.
                            foreach (ExportAdjacentElement adjacentElement in importElement.ObjectType.AdjacentElements.Values)
                            {
                                if (!adjacentElement.Export)
                                    continue;

                                switch (adjacentElement.Id)
                                {
                                case 1:                                     //Wall coverings


                                    // Only proceed if element is a Room, the only element with adjacent surfaces
                                    Autodesk.Revit.DB.Architecture.Room room = element as Autodesk.Revit.DB.Architecture.Room;
                                    if (room == null)
                                    {
                                        break;
                                    }

                                    // Boundary segments are measured at the location the
                                    // document's area and volume settings use for rooms, so
                                    // covering lengths follow the room computation.
                                    AreaVolumeSettings avSettings = AreaVolumeSettings.GetAreaVolumeSettings(element.Document);
                                    SpatialElementBoundaryOptions boundaryOptions = new SpatialElementBoundaryOptions();
                                    boundaryOptions.SpatialElementBoundaryLocation = avSettings.GetSpatialElementBoundaryLocation(SpatialElementType.Room);


                                    IList<IList<BoundarySegment>> segmentLoops = room.GetBoundarySegments(boundaryOptions);

                                    // Iterate through wall elements (edges of room solid)

                                    if (segmentLoops != null && segmentLoops.Count > 0)
                                    {

                                        foreach (IList<BoundarySegment> segmentLoop in segmentLoops)
                                        {
                                            if (segmentLoop != null && segmentLoop.Count > 0)
                                            {
                                                foreach (BoundarySegment segment in segmentLoop)
                                                {
                                                    // Only segments bounded by walls produce a covering.
                                                    // The external id joins the room and wall ids, so
                                                    // room 1234 and wall 5678 give "1234_5678".
                                                    Autodesk.Revit.DB.Element wallEl = element.Document.GetElement(segment.ElementId);
                                                    if (wallEl is Wall)
                                                    {
                                                        // Create new component for covering to export to Sigma
                                                        string interiorWallComponentMapping = string.Format("{0}_{1}", elementInternalId, segment.ElementId.IntegerValue);
                                                        string code = "";
                                                        // Retrieve code value from the room's wall finish code parameter if value is available. Otherwise, default to adjacent element's code
                                                        code = RevitUtilities.GetParameterValue(room, "Wall Finish Code");
                                                        if (string.IsNullOrEmpty(code))
                                                            code = adjacentElement.Code;

                                                        ComponentElement wallFinishComponent = null;
                                                        // A covering already linked to this room and wall
                                                        // pair is reused. Otherwise it is created at
                                                        // quantity 0 under the group found for the room with
                                                        // the code as number.
                                                        ComponentSearchResult wallCsr = _repository.FindComponentByExternalId(dataSource, interiorWallComponentMapping, _sigmaFile);
                                                        if (wallCsr.Component != null)
                                                            wallFinishComponent = wallCsr.Component;
                                                        else
                                                        {
                                                            //Find correct group in cost breakdown structure
                                                            ComponentElement group = FindOrCreateParentComponent(document, room, dataSource, code, false, exportResult);

                                                            wallFinishComponent = _repository.CreateComponent(group);
                                                            wallFinishComponent.SetQuantity(0);
                                                            if (!buildLibrary)
                                                            {
                                                                wallFinishComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, interiorWallComponentMapping));
                                                            }
                                                        }
                                                        // The first time a linked pair is met in a run, it
                                                        // is still in the deleted list. Removing it there
                                                        // and resetting the quantity makes the segments
                                                        // below rebuild the length from zero, and later
                                                        // segments of the same wall no longer reset it.
                                                        if (!buildLibrary)
                                                            if (exportResult.ExternalIdListOfDeletedComponents.ContainsKey(interiorWallComponentMapping))
                                                            {
                                                                RemoveExternalIdsForElement(exportResult, document, wallEl, interiorWallComponentMapping);
                                                                wallFinishComponent.SetQuantity(0);
                                                            }




                                                        wallFinishComponent.Number.Value = code;
                                                        wallFinishComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(wallEl, _config.CategoryParameter);
                                                        wallFinishComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(wallEl, _config.OperationParameter);
                                                        wallFinishComponent.Name.Value = RevitUtilities.GetElementName(wallEl, _config.TextFieldParameter);
                                                        
                                                        // Each segment's curve length is converted to meters
                                                        // and added. Two segments of the same wall of 3.0
                                                        // and 2.0 give 5.0.
                                                        wallFinishComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(DisplayUnitType.DUT_METERS);
                                                        wallFinishComponent.SetQuantity(wallFinishComponent.Amount + (Calculator.ConvertRevitQuantityToRealQuantity(segment.GetCurve().Length, DisplayUnitType.DUT_METERS)));
                                                        
                                                        

                                                        // Room and level names are stored as custom fields.
                                                        // A room without a level gets no level field because
                                                        // SetOrCreateCustomField ignores null.
                                                        SetOrCreateCustomField(_repository, _sigmaFile, wallFinishComponent, "Revit_Room", "Room", room);

                                                        SetOrCreateCustomField(_repository, _sigmaFile, wallFinishComponent, "Revit_Level", "Level", room.Level);

                                                        // Room height, converted to meters, is stored as
                                                        // text when the room has that parameter.
                                                        Parameter roomHeight = room.get_Parameter(BuiltInParameter.ROOM_HEIGHT);

                                                        if (roomHeight != null)
                                                            _repository.SetOrCreateCustomField(_sigmaFile, wallFinishComponent,
                                                                                              "Revit_RoomHeight", "Room Height",
                                                                                              Calculator.ConvertRevitQuantityToRealQuantity(roomHeight.AsDouble(), DisplayUnitType.DUT_METERS).ToString());


                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case 2:                                     //Floor covering
                                                                            // Only proceed if element is a Room, the only element with adjacent surfaces
                                    Autodesk.Revit.DB.Architecture.Room room2 = element as Autodesk.Revit.DB.Architecture.Room;
                                    if (room2 == null)
                                    {
                                        break;
                                    }



                                    // Create new component for covering to export to Sigma
                                    string floorComponentMapping = string.Format("Floor_{0}", elementInternalId);
                                    string code2 = "";
                                    // Retrieve code value from the room's floor finish code parameter if value is available. Otherwise, default to adjacent element's code
                                    code2 = RevitUtilities.GetParameterValue(room2, "Floor Finish Code");
                                    if (string.IsNullOrEmpty(code2))
                                        code2 = adjacentElement.Code;

                                    ComponentElement floorFinishComponent = null;
                                    ComponentSearchResult floorCsr = _repository.FindComponentByExternalId(dataSource, floorComponentMapping, _sigmaFile);
                                    if (floorCsr.Component != null)
                                        floorFinishComponent = floorCsr.Component;
                                    else
                                    {
                                        //Find correct group in cost breakdown structure
                                        ComponentElement condition = FindOrCreateParentComponent(document, room2, dataSource, code2, false, exportResult);

                                        floorFinishComponent = _repository.CreateComponent(condition);
                                        floorFinishComponent.SetQuantity(0);
                                        if (!buildLibrary)
                                        {
                                            floorFinishComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, floorComponentMapping));
                                        }
                                    }
                                    // For floors the reset has no lasting effect on quantity,
                                    // because the room area replaces the quantity on every run.
                                    if (!buildLibrary)
                                        if (exportResult.ExternalIdListOfDeletedComponents.ContainsKey(floorComponentMapping))
                                        {
                                            RemoveExternalIdsForElement(exportResult, document, room2, floorComponentMapping);
                                            floorFinishComponent.SetQuantity(0);

                                        }


                                    floorFinishComponent.Number.Value = code2;
                                    floorFinishComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(room2, _config.CategoryParameter);
                                    floorFinishComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(room2, _config.OperationParameter);
                                    // The name takes the room's element name and adds " (Floor)",
                                    // for example "Kitchen (Floor)".
                                    floorFinishComponent.Name.Value = string.Format("{0} (Floor)", RevitUtilities.GetElementName(room2, _config.TextFieldParameter));
                                    floorFinishComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(DisplayUnitType.DUT_SQUARE_METERS);
                                    // The room area is converted to square meters and set, not
                                    // added, so re-exporting does not double it.
                                    floorFinishComponent.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(room2.Area, DisplayUnitType.DUT_SQUARE_METERS));

                                    SetOrCreateCustomField(_repository, _sigmaFile, floorFinishComponent, "Revit_Room", "Room", room2);

                                    SetOrCreateCustomField(_repository, _sigmaFile, floorFinishComponent, "Revit_Level", "Level", room2.Level);

                                    Parameter roomHeight2 = room2.get_Parameter(BuiltInParameter.ROOM_HEIGHT);

                                    if (roomHeight2 != null)
                                        _repository.SetOrCreateCustomField(_sigmaFile, floorFinishComponent,
                                                                          "Revit_RoomHeight", "Room Height",
                                                                          Calculator.ConvertRevitQuantityToRealQuantity(roomHeight2.AsDouble(), DisplayUnitType.DUT_METERS).ToString());
                                    break;

                                }
                            }
                        }
                    }
                    // Only when updating an existing data source, the element's own id and the ids
                    // of its grouping components leave the deleted list. This happens whether or
                    // not a component was written for the element.
                    if (!buildLibrary)
                        if (!isNewDataSource)
                            RemoveExternalIdsForElement(exportResult, document, element, elementInternalId);


                }


                // Flags the file for recalculation and sets the configured sort before Save writes
                // it to the target.
                _sigmaFile.Recalculate = true;
                _sigmaFile.RecalculateSpecified = true;
                _repository.SortBy = _config.SortBy;

                _repository.Save(dataProvider, _sigmaFile);
            }
            finally
            {
                // The logs are closed even when the export throws. Save only runs when the loop
                // finishes.
                if (log != null)
                {
                    log.Close();
                    log.Dispose();
                }

                if (logDetailed != null)
                {
                    logDetailed.Close();
                    logDetailed.Dispose();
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
        /// Takes off the deleted list the ids of every grouping component this element maps to
        /// under the cost breakdown structure, plus the given external id. Groups and rows still in
        /// use are then not reported as deleted.
        /// </summary>
        private void RemoveExternalIdsForElement(ExportResult result, Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Element element, string externalId)
        {
            foreach (GroupByParameter boundParameter in _config.CostBreakdownStructure)
            {
                RevitElementInfo elementInfo = GetElementInfoFromRevitParameter(document, element, boundParameter);
                if (elementInfo != null)
                    if (result.ExternalIdListOfDeletedComponents.ContainsKey(elementInfo.Id.ToString()))
                        result.ExternalIdListOfDeletedComponents.Remove(elementInfo.Id.ToString());
            }
            if (result.ExternalIdListOfDeletedComponents.ContainsKey(externalId))
                result.ExternalIdListOfDeletedComponents.Remove(externalId);
        }

        /// <summary>
        /// Stores the element's Name under the given id and display name. A null element, such as a
        /// missing level or phase, leaves the field untouched.
        /// </summary>
        public void SetOrCreateCustomField(SigmaFileRepository repository, SigmaFile file, ComponentElement component, string customFieldId, string customFieldName, Element element)
        {
            if (element != null)
                repository.SetOrCreateCustomField(file, component, customFieldId, customFieldName, element.Name);

        }

        /// <summary>
        /// Looks up the parameter by name on the instance first, then on the element's type or
        /// family symbol.
        /// </summary>
        private Parameter GetParameter(Element element, ParameterSet elementParamenters, string mapping)
        {
            Parameter parameter = null;
            parameter = RevitUtilities.GetParameterByName(elementParamenters, mapping);
            if (parameter == null)
                parameter = RevitUtilities.GetParameterFromObjectTypeOrFamilySymbol(element, mapping);
            return parameter;
        }

        /// <summary>
        /// Writes every mapping of exportMappings as a custom field. Keys are display names. Values
        /// are Revit parameter names, quoted fixed text, "ID", or one of the standard or family
        /// instance tokens. A value can match more than one rule, and each matching rule writes.
        /// </summary>
        private void SetComponentCustomFields(Element element,
            ComponentElement component)
        {

            this.SetExportMappings(element);

            ParameterSet elementParameters = element.Parameters;

            bool familyCustomField = false;

            foreach (KeyValuePair<string, string> mapping in exportMappings)
            {
                Parameter parameter = GetParameter(element, elementParameters, mapping.Value);

                if (parameter != null)
                {
                    // The field id comes from the parameter's own name with spaces as underscores,
                    // so "Fire Rating" gives "Revit_Fire_Rating".
                    string revitId = string.Format("Revit_{0}", parameter.Definition.Name.Replace(" ", "_"));

                    string unit = "";
                    // Numeric parameters get their unit, translated if configured, appended to the
                    // display name, so key "Width" with unit "m" shows as "Width(m)".
                    if (parameter.StorageType == StorageType.Double)
                    {
                        unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(parameter));
                        if (this._config.UnitTranslations.ContainsKey(unit))
                        {
                            unit = _config.UnitTranslations[unit];
                        }
                        unit = string.Format("({0})", unit);
                    }
                    string sigmaName = mapping.Key + (unit != string.Empty ? unit : "");
                    string value = GetParameterValue(element, parameter);

                    CustomFieldDefinition customField = _repository.GetCustomFieldDefinition(_sigmaFile, revitId);
                    // Field definitions are created only for non-empty values. An existing
                    // definition is always updated, and its value is set even when empty.
                    if (customField != null || !string.IsNullOrEmpty(value))
                    {
                        
                        // A real parameter named Family sets this flag. The "Family" token branch
                        // later in the same iteration then does not overwrite its value with the
                        // instance name.
                        if (string.Compare(revitId, "Revit_Family", StringComparison.InvariantCultureIgnoreCase) == 0)
                            familyCustomField = true;

                        if (customField == null)
                            customField = _repository.CreateCustomFieldDefinition(_sigmaFile, revitId);

                        customField.DisplayName = sigmaName;
                        _repository.SetCustomFieldValue(component, revitId, value);
                    }
                }

                // A value wrapped in double quotes is written as fixed text. "\"Concrete\"" stores
                // Concrete under "Revit_" plus the key with underscores.
                if (mapping.Value.StartsWith("\"") && (mapping.Value.EndsWith("\"")))
                {
                    string fixedText = mapping.Value.Trim().Substring(1, mapping.Value.Trim().Length - 2);
                    _repository.SetOrCreateCustomField(_sigmaFile, component, string.Format("Revit_{0}", mapping.Key.Replace(" ", "_")), mapping.Key, fixedText);
                }

                // "ID" in any case stores the element's integer id as text.
                if (mapping.Value.ToUpper().Equals("ID"))
                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_ElementID", mapping.Key, element.Id.IntegerValue.ToString());

                // Token values are resolved from element references. Level and phases store the
                // referenced element's name, and ObjectType stores the type name.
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

                if (element.Category != null)
                {
                    // Set custom fields.
                    if (mapping.Value.Equals("Category"))
                        _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Category", mapping.Key, element.Category.Name);
                }

                // Direction is only stored when RevitUtilities finds a defined direction for the
                // element.
                if (mapping.Value.Equals("Direction"))
                {
                    RevitUtilities.ElementDirection direction = RevitUtilities.GetDirectionForElement(element.Document, element);
                    if (direction != RevitUtilities.ElementDirection.Undefined)
                        _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Direction", mapping.Key, direction.ToString());
                }



                // Only applicable for family instance objects.
                if (this.familyInstanceParameters.Contains(mapping.Value))
                {
                    FamilyInstance familyInstance = element as FamilyInstance;
                    if (familyInstance != null)
                    {
                        if (mapping.Value.Equals("Family"))
                        {
                            if (!familyCustomField)
                                _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Family", mapping.Key, familyInstance.Name);
                        }



                        // Exceptions from reading the room properties are swallowed, so a failing
                        // lookup leaves the field unset instead of ending the export.
                        if (mapping.Value.Equals("Room"))
                        {
                            try
                            {
                                if (familyInstance.Room != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Room", mapping.Key, familyInstance.Room.Name);
                                else
                                {
                                    Autodesk.Revit.DB.Architecture.Room room = element as Autodesk.Revit.DB.Architecture.Room;
                                    if (room != null)
                                        _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Room", "Revit_Room", room.Name);
                                }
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
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_FromRoom", mapping.Key, familyInstance.FromRoom.Name);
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
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_ToRoom", mapping.Key, familyInstance.ToRoom.Name);
                            }
                            catch
                            {
                            }
                        }


                    }
                }
            }
            
        }

        /// <summary>
        /// Used when an element is merged into a component that already exists. "ID" mappings
        /// append the element id to the stored list, for example "123, 456". For other fields a
        /// conflicting value clears the stored value.
        /// </summary>
        private void UpdateCustomFields(Element element, ComponentElement existingComponent)
        {

            this.SetExportMappings(element);

            ParameterSet elementParameters = element.Parameters;

            List<string> keysForRemovingFromMapping = new List<string>();

            foreach (KeyValuePair<string, string> mapping in exportMappings)
            {
                string value = null;

                if (mapping.Value.ToUpper() == "ID")
                {
                    value = element.Id.IntegerValue.ToString();
                    // Only an existing "Revit_ElementID" value is extended. A component without
                    // that field gets no new one here.
                    CustomFieldValue existingComponentElementsCustomFieldValue = existingComponent.CustomFieldValues.Find(cfv => cfv.DefinitionId == "Revit_ElementID");
                    if (existingComponentElementsCustomFieldValue != null)
                        existingComponentElementsCustomFieldValue.Value += string.Format(", {0}", value);
                }
                else
                {
                    Parameter parameter = GetParameter(element, elementParameters, mapping.Value);

                    if (parameter != null)
                        value = GetParameterValue(element, parameter);


                    // The stored field is looked up as "Revit_" plus the mapping key. For example,
                    // two doors with fire ratings "30" and "60" merged into one component leave
                    // that field empty.
                    CustomFieldValue existingComponentsCustomFieldValue = existingComponent.CustomFieldValues.Find(cfv => cfv.DefinitionId ==
                                                                                                                          string.Format("Revit_{0}", mapping.Key));
                    if ((existingComponentsCustomFieldValue != null) &&
                        (!string.IsNullOrEmpty(value)) && (String.Compare(value, existingComponentsCustomFieldValue.Value) != 0))
                    {
                        existingComponentsCustomFieldValue.Value = string.Empty;
                        // Removing the key from exportMappings stops later elements in the run
                        // from checking it again. When SetExportMappings assigned the
                        // configuration's own dictionary, the removal applies to that dictionary.
                        keysForRemovingFromMapping.Add(mapping.Key);
                    }

                }

            }

            foreach (string key in keysForRemovingFromMapping)
                exportMappings.Remove(key);
        }

        /// <summary>
        /// Numeric values are converted from Revit units to display units, formatted invariantly,
        /// then rounded to 2 decimals and formatted with the current culture. A value of 2.456
        /// gives "2.46", or "2,46" under a comma culture. Other storage types go through
        /// RevitUtilities.
        /// </summary>
        private static string GetParameterValue(Element element, Parameter parameter)
        {
            string value = "";
            if (parameter.StorageType == StorageType.Double)
            {
                value = Calculator.ConvertRevitQuantityToRealQuantity(parameter.AsDouble(), RevitUtilities.GetDisplayUnitTypeForParameter(parameter)).ToString(System.Globalization.CultureInfo.InvariantCulture);
						    double valueAsDouble;
						    if (double.TryParse(value,System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out valueAsDouble))
							    value = Math.Round(valueAsDouble, 2).ToString();
            }
            else value = RevitUtilities.GetParameterValue(parameter);

            return value;
        }

        /// <summary>
        /// Adds standard and all custom fields to elements custom field list.
        /// </summary>
        private void SetExportMappings(Element element)
        {
            // With export-all, the mappings build up across elements and are never cleared, so
            // fields seen on earlier elements stay in the dictionary. Otherwise the dictionary is
            // replaced by the configured mappings whenever they are not null.
            if (_config.ExportAllParameters)
            {
                // If export all selected, include all parameters.
                foreach (Parameter parameter in element.Parameters)
                {
                    // Element-id and yes/no parameters are left out. The key is the name with
                    // underscores and the value is the original name, so "Fire Rating" maps under
                    // "Fire_Rating".
                    if (parameter.Definition == null || parameter.StorageType == StorageType.ElementId || parameter.Definition.ParameterType == ParameterType.YesNo)
                        continue;

                    if (!this.exportMappings.ContainsKey(parameter.Definition.Name.Replace(" ", "_")))
                        this.exportMappings.Add(parameter.Definition.Name.Replace(" ", "_"), parameter.Definition.Name);
                }

                // Include additional parameters
                foreach (String parameter in this.standardParameters)
                {
                    if (!this.exportMappings.ContainsKey(parameter))
                        this.exportMappings.Add(parameter, parameter);
                }

                foreach (String parameter in this.familyInstanceParameters)
                {
                    if (!this.exportMappings.ContainsKey(parameter))
                        this.exportMappings.Add(parameter, parameter);
                }

                // Project parameters are added last. Any name already present from the element's
                // parameters or the standard lists is not added twice.
                foreach (String parameter in projectParameters)
                {
                    if (!this.exportMappings.ContainsKey(parameter))
                        this.exportMappings.Add(parameter, parameter);
                }
            }
            else
            {
                if(_config.CustomFieldMappings != null)
                    this.exportMappings = _config.CustomFieldMappings;
            }
        }


        /// <summary>
        /// Finds the parent component based on the number of the element.
        /// If the parent component is not yet present, it will be created.
        /// </summary>
        /// <param name="document">The Revit document</param>
        /// <param name="element">The Revit element</param>
        /// <param name="dataSource">The data source (revit)</param>
        /// <returns></returns>
        private ComponentElement FindOrCreateParentComponent(Autodesk.Revit.DB.Document document, Element element, ExternalDataSource dataSource, string numberOfComponent, bool buildLibrary, ExportResult exportResult)
        {

            // Walks the cost breakdown structure from the root, finding or creating one child per
            // configured level, and returns the deepest one. With Level then Category, a wall on
            // Level 1 ends under root, then "Level 1", then "Walls".
            ComponentElement parentComponent = _sigmaFile.RootComponent;

            GroupByParameter boundParameter = null;
            for (int parameterIndex = 0; parameterIndex < _config.CostBreakdownStructure.Count; ++parameterIndex)
            {
                boundParameter = _config.CostBreakdownStructure[parameterIndex];
                RevitElementInfo elementInfo = GetElementInfoFromRevitParameter(document, element, boundParameter);

                // Undefined levels give no element info and are skipped. boundParameter still
                // keeps that level for the room check after the loop.
                if (elementInfo == null)
                    continue;


                ComponentSearchResult csr = null;

                if (boundParameter.ParameterType == GroupByParameterType.ContainsNumber ||
                    boundParameter.ParameterType == GroupByParameterType.RegEx ||
                    boundParameter.ParameterType == GroupByParameterType.RegExAdv)
                {
                    // Without a component number the element goes to a group named "No number", or
                    // "No " plus the object type reference parameter's text when that text is not
                    // empty.
                    if (string.IsNullOrEmpty(numberOfComponent))
                    {
                        csr = new ComponentSearchResult();
                        csr.Component = null;
                        csr.ParentComponent = parentComponent;

                        elementInfo.Value = String.Format("No {0}", string.IsNullOrEmpty(_config.ObjectTypeCostReferenceParameter.ToString()) ? "number" : _config.ObjectTypeCostReferenceParameter.ToString());
                        elementInfo.Id = 0;
                        csr.Component = _repository.FindOrCreateComponent(elementInfo.Value, parentComponent);
                    }
                    else
                    {
                        csr = new ComponentSearchResult();
                        csr.Component = null;
                        csr.ParentComponent = parentComponent;

                        if (boundParameter.ParameterType == GroupByParameterType.RegEx)
                        {
                            // The configuration value is "pattern;name", each part wrapped in one
                            // delimiter character that is removed. "$" plus a group name or number
                            // in the name is replaced by that group's match, so pattern (\d\d)\d*,
                            // name "Group $1" and number "2105" give "Group 21".
                            string[] strRegEx = boundParameter.Value.Split(';');
                            if (strRegEx.Length == 2)
                            {
                                string patternRegEx = strRegEx[0].Substring(1, strRegEx[0].Length - 2);
                                string nameRegEx = strRegEx[1].Substring(1, strRegEx[1].Length - 2);

                                Regex reg = new Regex(patternRegEx);
                                Match m = reg.Match(numberOfComponent);
                                // Groups are walked from 0 upward, so "$0" takes the whole match.
                                // A failed match still lists the pattern's groups, with empty
                                // values.
                                for (int groupCounter = 0; groupCounter < m.Groups.Count; groupCounter++)
                                {
                                    var groupName = reg.GroupNameFromNumber(groupCounter);
                                    nameRegEx = nameRegEx.Replace("$" + groupName, m.Groups[groupCounter].Value);
                                }
                                elementInfo.Value = nameRegEx;
                            }

                            elementInfo.Id = 0;
                            // The computed name is matched in full, ignoring case, against the
                            // Number or Name of the components below the current parent.
                            RecursivelyFindComponentByNumberOrText(parentComponent, elementInfo.Value, true, ref csr.Component);
                        }
                        else if (boundParameter.ParameterType == GroupByParameterType.RegExAdv)
                        {
                            // The configuration value is "parameter;pattern;name". The first part
                            // is used unchanged as a parameter name, and that parameter's value,
                            // or its "(No …)" placeholder, replaces the component number as the
                            // regex input.
                            string[] strRegEx = boundParameter.Value.Split(';');
                            if (strRegEx.Length == 3)
                            {
                                string patternRegEx = strRegEx[1].Substring(1, strRegEx[1].Length - 2);
                                string nameRegEx = strRegEx[2].Substring(1, strRegEx[2].Length - 2);

                                GroupByParameter bp = new ExportConfiguration.GroupByParameter(GroupByParameterType.NamedParameter);
                                bp.Value = strRegEx[0];
                                numberOfComponent = GetElementInfoFromRevitParameter(document, element, bp).Value;

                                Regex reg = new Regex(patternRegEx);
                                Match m = reg.Match(numberOfComponent);
                                for (int groupCounter = 0; groupCounter < m.Groups.Count; groupCounter++)
                                {
                                    var groupName = reg.GroupNameFromNumber(groupCounter);
                                    nameRegEx = nameRegEx.Replace("$" + groupName, m.Groups[groupCounter].Value);
                                }
                                elementInfo.Value = nameRegEx;
                            }

                            elementInfo.Id = 0;
                            RecursivelyFindComponentByNumberOrText(parentComponent, elementInfo.Value, true, ref csr.Component);
                        }
                        else
                        {
                            //We must pass the whole string to numCode: we add all non-empty numCode's of components to the total string and extract substring from it 
                            elementInfo.Value = numberOfComponent;
                            elementInfo.Id = 0;
                            string elementInfoValue = elementInfo.Value.ToLower();
                            if (parentComponent.Components != null)
                            {
                                foreach (ComponentElement componentInList in parentComponent.Components)
                                {
                                    if ((!string.IsNullOrEmpty(componentInList.Number.Value) &&
                                          elementInfoValue.Contains(componentInList.Number.Value.ToLower()))
                                          || string.Compare(elementInfoValue, componentInList.Name.Value, StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        csr.Component = componentInList;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (boundParameter.ParameterType == GroupByParameterType.FixedText)
                {
                    // A fixed text level finds or creates a child with that name directly under
                    // the current parent.
                    csr = new ComponentSearchResult();
                    csr.Component = _repository.FindOrCreateComponent(boundParameter.Value, parentComponent);
                    csr.ParentComponent = parentComponent;
                }
                else if (buildLibrary)
                {
                    // Look for component recursively
                    csr = _repository.FindComponentByNameRecusively(parentComponent, elementInfo.Value) ?? new ComponentSearchResult();
                }
                else
                {
                    // First look if we can find the component under the current parent
                    csr = _repository.FindComponentByExternalId(dataSource.Id, elementInfo.Id.ToString(), parentComponent);

                    // If not found, then look for component by name
                    if (csr.Component == null)
                    {
                        csr = _repository.FindComponentByNameRecusively(parentComponent, elementInfo.Value) ?? new ComponentSearchResult();
                    }
                }

                // New groups use unit "sum" and quantity 1, so their totals come from their
                // children.
                if (csr.Component == null)
                {
                    // Parent component not present yet. Create new one.
                    parentComponent = _repository.CreateComponent(parentComponent);
                    parentComponent.Name.Value = elementInfo.Value;
                    parentComponent.Unit = "sum"; // Hardcoded for now.
                    parentComponent.SetQuantity(1); // Hardcoded for now.

                    if (!buildLibrary)
                    {
                        // Only groups taken from element data get an external link. Pattern-based
                        // and fixed text groups have no element to link to.
                        if (boundParameter.ParameterType != GroupByParameterType.FixedText &&
                            boundParameter.ParameterType != GroupByParameterType.ContainsNumber &&
                            boundParameter.ParameterType != GroupByParameterType.RegEx &&
                            boundParameter.ParameterType != GroupByParameterType.RegExAdv &&
                            !buildLibrary)
                            parentComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, elementInfo.Id.ToString()));
                    }
                }
                else
                {

                    parentComponent = csr.Component;
                }
            }

            // All elements of type Revit.Architecture.Room will be stored in separate group
            if (element is Autodesk.Revit.DB.Architecture.Room &&
               (boundParameter == null || (boundParameter.ParameterType != GroupByParameterType.ContainsNumber &&
                boundParameter.ParameterType != GroupByParameterType.FixedText &&
                boundParameter.ParameterType != GroupByParameterType.RegEx &&
                boundParameter.ParameterType != GroupByParameterType.RegExAdv)))
            {
                string externalId = string.Format("Room_{0}", element.Id.IntegerValue);
                ComponentSearchResult csRptocessed = _repository.FindComponentByExternalId(dataSource, externalId, _sigmaFile);
                if (csRptocessed.Component != null)
                {
                    // A room group found again is taken off the deleted list so that it survives
                    // DeleteComponentsFromSigmaFile.
                    RemoveExternalIdsForElement(exportResult, document, element, externalId);
                    parentComponent = csRptocessed.Component;
                }
                else
                {
                    parentComponent = _repository.CreateComponent(parentComponent);
                    parentComponent.Name.Value = element.Name;
                    parentComponent.Unit = "sum"; // Hardcoded for now.
                    parentComponent.SetQuantity(1); // Hardcoded for now.

                    if (!buildLibrary)
                    {
                        parentComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, externalId));
                    }
                }
            }

            return parentComponent;
        }

        /// <summary>
        /// if matchWholeText = true, then a function recursively finds components where Number or Name matches the full searched text 
        /// if matchWholeText = false, then a function recursively finds components where the searched text contains the Number or equals the Name of existing component. Used function .Contains (part of the expression should be contained in existing component)
        /// </summary>
        /// <param name="parentComponent"></param>
        /// <param name="searchFor"></param>
        /// <param name="matchWholeText"></param>
        /// <param name="foundComponent"></param>
        private void RecursivelyFindComponentByNumberOrText(ComponentElement parentComponent, string searchFor, bool matchWholeText, ref ComponentElement foundComponent)
        {
            if (parentComponent == null || parentComponent.Components == null)
                return;
            foreach (ComponentElement component in parentComponent.Components)
            {
                if (matchWholeText)
                {
                    // Whole-text mode compares the search text, ignoring case, with each child's
                    // Number and Name.
                    if (string.Compare(component.Number.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(component.Name.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        foundComponent = component;
                        return;
                    }
                }
                else
                {
                    string searchForValue = searchFor.ToLower();
                    if ((!string.IsNullOrEmpty(component.Number.Value) &&
                                  searchForValue.Contains(component.Number.Value.ToLower()))
                                  || string.Compare(searchForValue, component.Name.Value, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        foundComponent = component;
                        return;
                    }
                }
            }
            foreach (ComponentElement child in parentComponent.Components)
                RecursivelyFindComponentByNumberOrText(child, searchFor, matchWholeText, ref foundComponent);
        }

        /// <summary>
        /// Walks the whole tree depth first. For each external item of the given data source it
        /// records its id, data source and the owning component's name. The first occurrence of an
        /// id is kept and later duplicates are ignored.
        /// </summary>
        private static void FillListOfExternalIds(System.Collections.Generic.Dictionary<string, ExportResult.DeletedComponent> listOfExternalIds,
                                                    string dataSourceId, ComponentElement sourceComponent)
        {
            foreach (ExternalDataElementItem element in sourceComponent.ExternalData)
            {
                if (element.DataSourceId == dataSourceId)
                    if (!listOfExternalIds.ContainsKey(element.ExternalId))
                        listOfExternalIds.Add(element.ExternalId, new ExportResult.DeletedComponent(element.DataSourceId, element.ExternalId, sourceComponent.Name.Value));
            }

            foreach (ComponentElement componentElement in sourceComponent.Components)
            {
                FillListOfExternalIds(listOfExternalIds, dataSourceId, componentElement);
            }
        }

        /// <summary>
        /// Turns one cost breakdown level into the id and name of the grouping value for an
        /// element. Missing values become placeholders such as "(No Level)" whose id is the text's
        /// hash code, so equal placeholders share one id within a run. Returns null for Undefined
        /// and for any type not handled.
        /// </summary>
        private RevitElementInfo GetElementInfoFromRevitParameter(Autodesk.Revit.DB.Document document, Element element, GroupByParameter configParameter)
        {
            switch (configParameter.ParameterType)
            {
                case GroupByParameterType.Undefined:
                    return null;
                case GroupByParameterType.Level:
                    // Stairs are grouped by their "Base Level" parameter instead of LevelId.
                    if (String.Compare(element.Category.Name, "Stairs", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        Parameter levelParameter = RevitUtilities.GetParameterByName(element, "Base Level");

                        if (levelParameter == null)
                        {
                            string noValue_ = "(No Level)";
                            return new RevitElementInfo(noValue_.GetHashCode(), noValue_); ;
                        }

                        ElementId baseLevelId = levelParameter.AsElementId();

                        Autodesk.Revit.DB.Level baseLevel = document.GetElement(baseLevelId) as Autodesk.Revit.DB.Level;

                        if (baseLevel == null)
                        {
                            string noValue_ = "(No Level)";
                            return new RevitElementInfo(noValue_.GetHashCode(), noValue_); ;
                        }

                        return new RevitElementInfo(baseLevel.Id.IntegerValue, baseLevel.Name);
                    }
                    // A level id of -1 is treated as no level.
                    if (element.LevelId == null || element.LevelId.IntegerValue == -1)
                    {
                        string noValue = "(No Level)";
                        return new RevitElementInfo(noValue.GetHashCode(), noValue); ;
                    }
                    return new RevitElementInfo(element.LevelId.IntegerValue, element.Document.GetElement(element.LevelId).Name);
                case GroupByParameterType.Category:
                    if (element.Category == null)
                    {
                        string noValue = "(No Category)";
                        return new RevitElementInfo(noValue.GetHashCode(), noValue);
                    }
                    return new RevitElementInfo(element.Category.Id.IntegerValue, element.Category.Name);

                case GroupByParameterType.Group:
                    if (element.GroupId == null || element.GroupId == ElementId.InvalidElementId)
                    {
                        string noValue = "(No Group)";
                        return new RevitElementInfo(noValue.GetHashCode(), noValue);
                    }
                    return new RevitElementInfo(element.GroupId.IntegerValue, element.Document.GetElement(element.GroupId).Name);

                case GroupByParameterType.ObjectType:
                    ElementType objectType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                    if (objectType == null)
                    {
                        string noValue = "(No ObjectType)";
                        return new RevitElementInfo(noValue.GetHashCode(), noValue);
                    }
                    return new RevitElementInfo(objectType.Id.IntegerValue, objectType.Name);

                case GroupByParameterType.PhaseCreated:
                    if (element.CreatedPhaseId == null || element.CreatedPhaseId == ElementId.InvalidElementId)
                    {
                        string noValue = "(No PhaseCreated)";
                        return new RevitElementInfo(noValue.GetHashCode(), noValue);
                    }
                    return new RevitElementInfo(element.CreatedPhaseId.IntegerValue, element.Document.GetElement(element.CreatedPhaseId).Name);

                case GroupByParameterType.PhaseDemolished:
                    if (element.DemolishedPhaseId == null || element.DemolishedPhaseId == ElementId.InvalidElementId)
                    {
                        string noValue = "(No PhaseDemolished)";
                        return new RevitElementInfo(noValue.GetHashCode(), noValue);
                    }
                    return new RevitElementInfo(element.DemolishedPhaseId.IntegerValue, element.Document.GetElement(element.DemolishedPhaseId).Name);

                case GroupByParameterType.Family:
                    FamilyInstance instance = element as FamilyInstance;
                    if (instance == null || instance.Symbol == null || instance.Symbol.Family == null)
                    {
                        string noValue = "(No Family)";
                        return new RevitElementInfo(noValue.GetHashCode(), noValue);
                    }

                    return new RevitElementInfo(instance.Symbol.Family.Id.IntegerValue, instance.Symbol.Family.Name);

                // The named parameter is read from the instance first and then from the element's
                // type. It gives "(No <name>)" when neither has it or its value is empty.
                case GroupByParameterType.NamedParameter:
                    string namedParameter = configParameter.Value;
                    Parameter namedInstanceParameter = RevitUtilities.GetParameterByName(element.Parameters, namedParameter);

                    if (namedInstanceParameter == null)
                    {
                        ElementType namedObjectType = element.Document.GetElement(element.GetTypeId()) as ElementType;

                        if (namedObjectType == null)
                        {
                            string noValue = String.Format("(No {0})", namedParameter);
                            return new RevitElementInfo(noValue.GetHashCode(), noValue);
                        }
                        namedInstanceParameter = RevitUtilities.GetParameterByName(namedObjectType.Parameters, namedParameter);
                        if (namedInstanceParameter == null)
                        {
                            string noValue = String.Format("(No {0})", namedParameter);
                            return new RevitElementInfo(noValue.GetHashCode(), noValue);
                        }
                    }

                    string parameterValue = GetParameterValue(element, namedInstanceParameter);

                    // Numeric values carry their unit in the group name, so a 2.5 m value groups
                    // under "2.5 m".
                    if (namedInstanceParameter.StorageType == StorageType.Double)
                    {
                        string unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(namedInstanceParameter));
                        if (this._config.UnitTranslations.ContainsKey(unit))
                        {
                            unit = _config.UnitTranslations[unit];
                        }
                        parameterValue = string.Format("{0} {1}", parameterValue, unit);
                    }

                    if (String.IsNullOrEmpty(parameterValue))
                        parameterValue = String.Format("(No {0})", namedParameter);

                    return new RevitElementInfo(parameterValue.GetHashCode(), parameterValue);

                // One leading and one trailing double quote are removed and the text is trimmed
                // again, so "\" Roof \"" gives "Roof".
                case GroupByParameterType.FixedText:
                    string fixedText = configParameter.Value.Trim();
                    if (fixedText.StartsWith("\""))
                        fixedText = fixedText.Substring(1, fixedText.Length - 1);

                    if (fixedText.EndsWith("\""))
                        fixedText = fixedText.Substring(0, fixedText.Length - 1);

                    fixedText = fixedText.Trim();

                    return new RevitElementInfo(fixedText.GetHashCode(), fixedText);
                // These types return id 0 and no value. FindOrCreateParentComponent computes the
                // name from the component number.
                case GroupByParameterType.ContainsNumber:
                case GroupByParameterType.RegEx:
                case GroupByParameterType.RegExAdv:
                    return new RevitElementInfo(0, null);


            }

            return null;
        }

        /// <summary>
        /// Reloads the file from the given path, replacing the in-memory file. It removes every
        /// listed component found by data source and external id from its parent, then saves. A
        /// component found without a parent is left in place.
        /// </summary>
        internal void DeleteComponentsFromSigmaFile(Dictionary<string, ExportResult.DeletedComponent> deletedComponents, string sigmaFileName)
        {
            AlviRia.Sigma.Data.XmlFileDataProvider dataProvider = new AlviRia.Sigma.Data.XmlFileDataProvider(sigmaFileName);

            _sigmaFile = _repository.Load(dataProvider);

            foreach (ExportResult.DeletedComponent deleted in deletedComponents.Values)
            {
                ComponentSearchResult csr = _repository.FindComponentByExternalId(deleted.DataSourceId, deleted.ExternalId,
                                                                                 _sigmaFile);
                if (csr != null && csr.ParentComponent != null)
                {
                    csr.ParentComponent.Components.Remove(csr.Component);
                }
            }

            _repository.Save(dataProvider, _sigmaFile);
        }

        /// <summary>
        /// Mutable id and name pair for one grouping level. The id is turned into text when it is
        /// used as an external id.
        /// </summary>
        class RevitElementInfo
        {
            public int Id { get; set; }
            public string Value { get; set; }

            public RevitElementInfo(int id, string value)
            {
                this.Id = id;
                this.Value = value;
            }
        }
    }
}
