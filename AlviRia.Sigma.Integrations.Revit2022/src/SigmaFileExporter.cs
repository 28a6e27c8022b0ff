/*
 * Exports the active Revit document's elements into the component tree held in _sigmaFile, then
 * saves it through an XmlFileDataProvider at the configured path. Export first loads the existing
 * output file or a template, then finds or creates the ExternalDataSource tied to this model, and
 * records every external id already stored under that source as a candidate deletion in the
 * ExportResult. Each collected element becomes a component through an import element from
 * ElementFactory. The component is placed under a folder chain that FindOrCreateParentComponent
 * builds from the cost breakdown structure, and it gains custom fields, material children and room
 * finish components; ids met again are struck from the deletion list. The fields _sigmaFile,
 * _config and exportMappings are shared and mutated across these calls, and
 * DeleteComponentsFromSigmaFile reloads a saved file to remove components by the data source and
 * external ids it is given.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Interop;
using System.Text.RegularExpressions;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Model;
using AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2022.Helpers;

namespace AlviRia.Sigma.Integrations.Revit2022
{
    /// <summary>
    /// Holds the state of one export run: the repository, the in-memory file, the output path
    /// chosen by the constructor, and the custom field mappings, which are filled per element while
    /// the export loop runs.
    /// </summary>
    public class SigmaFileExporter
    {
        /// <summary>
        /// Performs every load, search, create, custom field write and save on the file; it also
        /// receives SortBy just before the final Save.
        /// </summary>
        private SigmaFileRepository _repository;
        /// <summary>
        /// Starts as the repository's default file and is replaced in Export by a loaded output
        /// file or template; DeleteComponentsFromSigmaFile replaces it again with a fresh load.
        /// </summary>
        private SigmaFile _sigmaFile;
        /// <summary>
        /// Output path used by Export for loading, saving and naming the log files; the constructor
        /// switches it to LibraryFileName for library builds.
        /// </summary>
        private string _sigmaFileName;

        /// <summary>
        /// Provider type written on new data sources and used to find existing ones, together with
        /// a guid, project number or path property.
        /// </summary>
        public static string RevitExternalDataProviderTypeName = "Autodesk Revit";

        /// <summary>
        /// Assigned in Export from RevitUtilities.AllProjectParameters right after
        /// RetrieveProjectParameters. SetExportMappings iterates it in export-all mode, so it must
        /// be set before any element reaches SetComponentCustomFields.
        /// </summary>
        List<string> projectParameters;
        /// <summary>
        /// Mapping values that SetComponentCustomFields resolves from FamilyInstance members
        /// instead of parameters; in export-all mode they are also added as mapping keys.
        /// </summary>
        List<string> familyInstanceParameters = new List<string> { "Family", "Room", "FromRoom", "ToRoom" };
        /// <summary>
        /// Pseudo-parameters that SetComponentCustomFields resolves by name (level, type, phases,
        /// category, direction); in export-all mode they are added as mapping keys.
        /// </summary>
        List<string> standardParameters = new List<string> { "Level", "ObjectType", "PhaseCreated", "PhaseDemolished", "Category", "Direction" };

        private ExportConfiguration.ExportConfiguration _config;
        /// <summary>
        /// Maps a custom field display key to a Revit parameter name or special token. In
        /// export-all mode it only grows across elements; otherwise it is replaced by the config's
        /// CustomFieldMappings.
        /// </summary>
        Dictionary<string, string> exportMappings = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="config">The export configuration to drive the process of populating the Sigma file.</param>
        /// <param name="buildLibrary">Whether the process will generate a project library file.</param>
        public SigmaFileExporter(ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            _repository = new SigmaFileRepository();
            // A default file exists from the start, so Export has something to fill when neither
            // the output file nor a template is on disk.
            _sigmaFile = _repository.CreateDefaultSigmaFile();
            _sigmaFileName = config.SigmaFileName;
            _config = config;

            // For a library build the cost breakdown structure is switched through
            // ImportExportFormUtils before anything reads _config. The file is marked
            // ProjectLibrary and output goes to LibraryFileName. Export checks FileType only after
            // it may have loaded a file from disk, so an existing file's stored type then decides
            // library behaviour.
            if (buildLibrary)
            {
                ImportExportFormUtils.SetCostBreakdownStructureForProjectLibrary(_config);
                _sigmaFile.FileType = SigmaFileFileType.ProjectLibrary;
                _sigmaFileName = _config.LibraryFileName;
            }
        }

#region Utilities

        /// <summary>
        /// Writes "name: value" for an optional element and prints the literal "null" when it is
        /// absent, so the detailed log always contains the line.
        /// </summary>
        private void WriteElementPropertyName(string name, Element elementProperty, StreamWriter sw)
        {
            if (elementProperty == null)
                sw.WriteLine(string.Format("{0}: null", name));
            else
                sw.WriteLine(string.Format("{0}: {1}", name, elementProperty.Name));
        }

        /// <summary>
        /// ElementId overload: prints the id's string form for group, level and phase ids without
        /// resolving their elements.
        /// </summary>
        private void WriteElementPropertyName(string name, ElementId elementProperty, StreamWriter sw)
        {
            if (elementProperty == null)
                sw.WriteLine(string.Format("{0}: null", name));
            else
                sw.WriteLine(string.Format("{0}: {1}", name, elementProperty.ToString()));
        }

        /// <summary>
        /// Appends one element to a pair of logs. The summary log gets a tab-separated row matching
        /// the header written in Export. The detailed log gets a block with the element's ids,
        /// instance parameters, type parameters, category with subcategories and family symbol
        /// parameters. Export opens both writers of a pair together or leaves both null, and only
        /// log is tested here.
        /// </summary>
        private void WriteRevitElement(Element element, StreamWriter log, StreamWriter detailedLog)
        {
            if (log != null)
            {
                detailedLog.WriteLine();

                string tempName;
                string tempCategoryName;
                // Name and Category are read inside try blocks, so any exception from them writes
                // "?" into the log instead of stopping the export.
                try
                {
                    tempName = element.Name;
                }
                catch
                {
                    tempName = "?";
                }
                try
                {
                    tempCategoryName = element.Category == null ? "" : element.Category.Name;
                }
                catch
                {
                    tempCategoryName = "?";
                }
                // Columns follow the header "Name\tCategory\tType\tId" that Export writes when it
                // opens the summary file.
                log.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}", tempName, tempCategoryName, element.GetType().FullName, element.Id.IntegerValue));

                string detailString = string.Format("{0} (Category: {1} - Type: {2})", tempName, tempCategoryName, element.GetType().FullName);
                detailedLog.WriteLine(detailString);
                // Underlines the heading with one dash per character, e.g. a 20-character heading
                // gets 20 dashes.
                for (int i = 0; i < detailString.Length; i++) detailedLog.Write("-");
                detailedLog.WriteLine();

                // The type may be missing; the as-cast then yields null, the ObjectType line
                // prints "null" and the type parameter section below is skipped.
                ElementType objectType = element.Document.GetElement(element.GetTypeId()) as ElementType;

                detailedLog.WriteLine(string.Format("Id: {0}", element.Id.IntegerValue.ToString()));

                WriteElementPropertyName("DesignOption", element.DesignOption, detailedLog);
                WriteElementPropertyName("Group", element.GroupId, detailedLog);
                WriteElementPropertyName("Level", element.LevelId, detailedLog);
                WriteElementPropertyName("ObjectType", objectType, detailedLog);
                WriteElementPropertyName("PhaseCreated", element.CreatedPhaseId, detailedLog);
                WriteElementPropertyName("PhaseDemolished", element.DemolishedPhaseId, detailedLog);

                detailedLog.WriteLine();

                foreach (Parameter parameter in element.Parameters)
                {
                    // Parameters without a definition have no name to print and are skipped here
                    // and in both sections below.
                    if (parameter.Definition == null) continue;
                    string parameterName = parameter.Definition.Name;
                    string parameterValue = RevitUtilities.GetParameterValue(parameter);
                    string parameterUnit;
                    try
                    {
                        // Any exception from GetUnitTypeId is logged as unit "?" rather than
                        // aborting the element's block.
                        parameterUnit = parameter.GetUnitTypeId().ToString();
                    }
                    catch
                    {
                        parameterUnit = "?";
                    }
                    // Instance lines also show the definition's ParameterType; type and symbol
                    // lines below print only value and unit.
                    string parameterType = parameter.Definition.ParameterType.ToString();

                    detailedLog.WriteLine(string.Format("{0}: {1} (unit:{2}; type:{3})", parameterName, parameterValue, parameterUnit, parameterType));

                }

                // The type section is indented by four spaces so it reads as a sub-block of the
                // element.
                if (objectType != null)
                {
                    detailedLog.WriteLine();
                    detailedLog.WriteLine("    ObjectType parameters");
                    detailedLog.WriteLine("    ---------------------");
                    detailedLog.WriteLine("    Name: " + objectType.Name);

                    foreach (Parameter parameter in objectType.Parameters)
                    {
                        if (parameter.Definition == null) continue;
                        string parameterName = parameter.Definition.Name;
                        string parameterValue = RevitUtilities.GetParameterValue(parameter);
                        string parameterUnit;
                        try
                        {
                            parameterUnit = parameter.GetUnitTypeId().ToString();
                        }
                        catch
                        {
                            parameterUnit = "?";
                        }

                        detailedLog.WriteLine(string.Format("    {0}: {1} ({2})", parameterName, parameterValue, parameterUnit));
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
                    // Subcategory names are listed one per line under the element's category.
                    if (element.Category.SubCategories != null)
                    {
                        foreach (Category subCategory in element.Category.SubCategories)
                        {
                            detailedLog.WriteLine(string.Format("    {0}", subCategory.Name));
                        }
                    }
                }

                // Family instances also dump the parameters of their FamilySymbol when one is set.
                if (element is FamilyInstance)
                {
                    FamilyInstance funs = element as FamilyInstance;
                    if (funs != null && funs.Symbol != null)
                    {
                        FamilySymbol familySymbol = funs.Symbol;
                        detailedLog.WriteLine();
                        detailedLog.WriteLine("    FamilySymbol parameters");
                        detailedLog.WriteLine("    -----------------------");
                        detailedLog.WriteLine("    Id: " + familySymbol.Id?.ToString());
                        detailedLog.WriteLine("    Name: " + familySymbol.Name);

                        foreach (Parameter parameter in familySymbol.Parameters)
                        {
                            if (parameter.Definition == null) continue;
                            string parameterName = parameter.Definition.Name;
                            string parameterValue = RevitUtilities.GetParameterValue(parameter);
                            string parameterUnit;
                            try
                            {
                                // Symbol units come from
                                // RevitUtilities.GetDisplayUnitTypeForParameter instead of
                                // GetUnitTypeId; any failure still prints "?".
                                parameterUnit = RevitUtilities.GetDisplayUnitTypeForParameter(parameter).ToString();
                            }
                            catch (Exception)
                            {
                                parameterUnit = "?";
                            }

                            detailedLog.WriteLine(string.Format("    {0}: {1} ({2})", parameterName, parameterValue, parameterUnit));
                        }
                    }
                }
            }
        }

#endregion

        /// <summary>
        /// Folder key produced by GetElementInfoFromRevitParameter. Id is the backing element's id
        /// for level, category, group, type, phase and family values, and the string hash of the
        /// text for parameter or fixed text values; Value is the folder name.
        /// FindOrCreateParentComponent stores Id as the external id of folders it creates.
        /// </summary>
        private class RevitElementInfo
        {
            public int Id { get; set; }
            public string Value { get; set; }

            public RevitElementInfo(int id, string value)
            {
                this.Id = id;
                this.Value = value;
            }
        }

        /// <summary>
        /// Pairs a grouping value with its Id (the value's string hash) and whether it was treated
        /// as text or number; returned by the two-argument GetElementInfoFromRevitParameter.
        /// </summary>
        private class GroupElementInfo
        {
            public int Id { get; set; }
            public string Value { get; set; }
            public CustomParameterType CustomParameterType { get; set; }

            public GroupElementInfo(int id, string value, CustomParameterType customParameterType)
            {
                this.Id = id;
                this.Value = value;
                this.CustomParameterType = customParameterType;
            }
        }

        /// <summary>
        /// Kind set on GroupElementInfo: Number for numeric parameter types, Text for text
        /// parameters.
        /// </summary>
        private enum CustomParameterType
        {
            Text,
            Number
        }

        private enum IntervalDesign
        {
            SmallerThan,
            LargerThan,
            SmallerOrEqualTo,
            LargerOrEqualTo
        }

        #region Export algorithm

        /// <summary>
        /// Runs the whole export and returns an ExportResult whose
        /// ExternalIdListOfDeletedComponents lists the ids stored under this model's data source
        /// that no processed element claimed again. guid identifies the model and is stored in
        /// braces as the data source Name; it is passed on by ref to ExtensibleStorage. Throws when
        /// the command data or progress bar is null, or when no categories are selected and
        /// ExportAllCategories is off.
        /// </summary>
        internal ExportResult Export(ref Guid guid, ExternalCommandData commandData, ProgressBarForm progressBar)
        {
            if (commandData == null)
                throw new ArgumentNullException("commandData");
            if (progressBar == null)
                throw new ArgumentNullException("progressBar");
            if (_config.Categories.Count == 0 && !_config.ExportAllCategories)
                throw new ArgumentException("No categories selected to export");

            ExportResult result = new ExportResult();
            // One provider for the output path serves both the load below and the Save at the end.
            XmlFileDataProvider sigmaFileProvider = new XmlFileDataProvider(_sigmaFileName);
            Document revitDocument = commandData.Application.ActiveUIDocument.Document;

            // Project parameters must be retrieved before the element loop, because
            // SetExportMappings reads projectParameters in export-all mode.
            RevitUtilities.RetrieveProjectParameters(revitDocument);
            projectParameters = RevitUtilities.AllProjectParameters;

            ExternalDataSource dataSource = null;
            if (File.Exists(_sigmaFileName))
            {
                _sigmaFile = _repository.Load(sigmaFileProvider);
                if (_sigmaFile != null)
                {
                    // Data sources are matched in this order: braced guid, then project number,
                    // then document path, then document path under the provider type "Autodesk
                    // Revit 9.1". The first hit wins, e.g. guid {…} is tried before the model's
                    // project number.
                    dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "guid", string.Format("{{{0}}}", guid.ToString()), _sigmaFile);

                    // check if the model has been exported to this Sigma file with other guid 
                    if (dataSource == null)
                    {
                        dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "projectnumber", commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number, _sigmaFile);
                        if (dataSource == null)
                        {
                            dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "path", commandData.Application.ActiveUIDocument.Document.PathName, _sigmaFile);
                            if (dataSource == null)
                                dataSource = _repository.FindExternalDataSourceByTypeAndProperty("Autodesk Revit 9.1", "path", revitDocument.PathName, _sigmaFile);
                        }

                        // if data source found by project number or path, project guid is missing, so add it
                        if (dataSource != null)
                        {
                            // A source matched by number or path is renamed to this model's braced
                            // guid, so the next export finds it by guid straight away.
                            dataSource.Name = string.Format("{{{0}}}", guid.ToString());
                        }
                    }
                }
            }
            else
            {
                // When the output file does not exist yet, a template is loaded only if templates
                // are enabled, a name is set and that file exists; otherwise the constructor's
                // default file is filled.
                if (_config.UseTemplateFile && !string.IsNullOrEmpty(_config.TemplateFileName) && File.Exists(_config.TemplateFileName))
                {
                    XmlFileDataProvider templateFileProvider = new XmlFileDataProvider(_config.TemplateFileName);
                    _sigmaFile = _repository.Load(templateFileProvider);
                }
            }

            // isNewDataSource also controls whether processed elements are struck from the
            // deletion list at the end of each iteration; a brand-new source has no deletion
            // candidates.
            bool isNewDataSource = dataSource == null;
            if (isNewDataSource)
            {
                dataSource = new ExternalDataSource();

                // Picks the first free id of the form Revit_N, e.g. with Revit_1 and Revit_2
                // already in the file the loop stops at Revit_3.
                int dataSourceCount = 0;
                do
                {
                    dataSourceCount++;
                    dataSource.Id = string.Format("Revit_{0}", dataSourceCount);
                }
                while (_repository.FindExternalDataSourceById(dataSource.Id, _sigmaFile) != null);
                dataSource.Name = string.Format("{{{0}}}", guid.ToString());
                dataSource.Provider.Type = RevitExternalDataProviderTypeName;
                // Project number and path are stored so that a later export under a different guid
                // can still find this source through the fallbacks above.
                dataSource.Provider.SetPropertyValue("projectnumber", revitDocument.ProjectInformation.Number);
                dataSource.Provider.SetPropertyValue("path", revitDocument.PathName);

                _sigmaFile.ProjectData.ExternalDataSources.Add(dataSource);
            }
            else
            {
                // For an existing source, every external id recorded under it anywhere in the tree
                // is first assumed deleted. Each processed element strikes its own ids again, so
                // what remains at the end is what no longer appears in the model.
                FillListOfExternalIds(result.ExternalIdListOfDeletedComponents, dataSource.Id, _sigmaFile.RootComponent);
            }

            // Asks only when a rules file is configured; No and any other result, such as closing
            // the box, store false. The answer lands on the shared _config object, which is also
            // handed to ElementFactory and PopulateSigmaComponent.
            if (!String.IsNullOrEmpty(_config.MeasurementRulesFileName))
            {
                string message = "You have measurement rules configured. Apply them?";

                // The message box is owned by the WPF window found from Revit's main window
                // handle.
                var source = HwndSource.FromHwnd(commandData.Application.MainWindowHandle);
                System.Windows.Window window = source.RootVisual as System.Windows.Window;

                MessageBoxResult messageBoxResult = MessageBox.Show(window, message, "Measurement Rules", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                switch (messageBoxResult)
                {
                    case MessageBoxResult.Yes:
                        _config.UseMeasurementRules = true;
                        break;
                    case MessageBoxResult.No:
                        _config.UseMeasurementRules = false;
                        break;
                    default:
                        _config.UseMeasurementRules = false;
                        break;
                }
            }

            // set the IsPresent flag on all the properties in config who are found in this data source
            _config.SetIsPresentFlag(true);

            // Log files sit next to the output file and reuse its name without extension, e.g.
            // output Job.xml gives Job.ExportedObjects.txt, Job.ExportedObjectsDetailed.txt,
            // Job.NonExportedObjects.txt and Job.NonExportedObjectsDetailed.txt.
            FileInfo fi = new FileInfo(_sigmaFileName);

            // it may be we're exporting to a directory that doesn't exist
            fi.Directory.Create();

            StreamWriter exportedObjectsFile = null;
            StreamWriter exportedObjectsDetailedFile = null;
            StreamWriter nonExportedObjectsFile = null;
            StreamWriter nonExportedObjectsDetailedFile = null;

            // Summary and detailed writers are opened as a pair per option, which
            // WriteRevitElement relies on when it tests only the summary writer.
            if (_config.LogExportedObjects)
            {
                exportedObjectsFile = new StreamWriter(string.Format("{0}\\{1}.ExportedObjects.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
                exportedObjectsFile.WriteLine("Name\tCategory\tType\tId");
                exportedObjectsDetailedFile = new StreamWriter(string.Format("{0}\\{1}.ExportedObjectsDetailed.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
            }
            if (_config.LogNonExportedObjects)
            {
                nonExportedObjectsFile = new StreamWriter(string.Format("{0}\\{1}.NonExportedObjects.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
                nonExportedObjectsFile.WriteLine("Name\tCategory\tType\tId");
                nonExportedObjectsDetailedFile = new StreamWriter(string.Format("{0}\\{1}.NonExportedObjectsDetailed.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
            }

            // Elements to export are gathered by ExportConfigurationData from the model, the
            // category settings in _config and the per-model storage fetched with guid.
            ExportConfigurationData exportConfigurationData = new ExportConfigurationData(revitDocument, SigmaRevitToolsApplication.ExtensibleStorage(ref guid, revitDocument));
            var elements = exportConfigurationData.PopulateCategoriesFromModel(_config, true);

            string statusbarString = "Exporting elements to Sigma...";
            bool isProjectLibrary = false;
            // The flag mirrors the file type after any load; throughout the loop it switches off
            // external ids, quantity merging, materials and finish components.
            if (_sigmaFile.FileType == SigmaFileFileType.ProjectLibrary)
            {
                statusbarString = "Exporting element types to Project Library...";
                isProjectLibrary = true;
            }

            // The root component takes the document title without ".rvt", e.g. "Tower.rvt" becomes
            // "Tower".
            if (revitDocument.Title != null)
                _sigmaFile.RootComponent.Name.Value = revitDocument.Title.Replace(".rvt", "");

            // With an operation parameter configured, the Operation column of the contents sheet
            // is shown, creating any missing settings objects on the way.
            if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
            {
                if (_sigmaFile.ProjectSettings == null) _sigmaFile.ProjectSettings = new ProjectSettings();
                if (_sigmaFile.ProjectSettings.ContentsSheet == null) _sigmaFile.ProjectSettings.ContentsSheet = new ContentsSheet();
                if (_sigmaFile.ProjectSettings.ContentsSheet.Columns == null) _sigmaFile.ProjectSettings.ContentsSheet.Columns = new ColumnState();

                _sigmaFile.ProjectSettings.ContentsSheet.Columns.Operation = Check.show;
                _sigmaFile.ProjectSettings.ContentsSheet.Columns.OperationSpecified = true;
            }
            // The aggregated branch below adds each element's quantity onto the component it
            // finds, so values from this data source are cleared first unless every object type is
            // itemized.
            if (!_config.AllObjectTypesItemized)
            {
                _repository.ClearValuesForDataSource(dataSource.Id, _sigmaFile.RootComponent);
            }

            // The finally block closes whichever log writers were opened, even if the loop or the
            // Save throws.
            try
            {
                int i = 0;
                // The bar counts handled elements; elements.Count() is evaluated again for each
                // status text.
                progressBar.Maximum = elements.Count();
                progressBar.Value = i;
                progressBar.Text = string.Format(statusbarString);

                foreach (Element element in elements)
                {
                    progressBar.Value = i;
                    progressBar.Text = string.Format("Exporting {0} out of {1} elements", i, elements.Count());

                    // Null entries only advance the counter.
                    if (element == null)
                    {
                        i++;
                        continue;
                    }

                    // A null import element means the element is not exported: it goes to the
                    // non-exported logs and the loop moves on.
                    ImportElement.IRevitImportElement revitImportElement = ElementFactory.GetImportElement(element, _config, isProjectLibrary, revitDocument);

                    // log element
                    if (revitImportElement == null)
                    {
                        WriteRevitElement(element, nonExportedObjectsFile, nonExportedObjectsDetailedFile);
                        i++;
                        continue;
                    }

                    WriteRevitElement(element, exportedObjectsFile, exportedObjectsDetailedFile);

                    // if no element in Sigma, create new element
                    string externalId = element.Id.IntegerValue.ToString();
                    // Searches the whole file for a component carrying this data source and
                    // external id; Component is null when the element was never exported into this
                    // source.
                    ComponentSearchResult componentByExternalId = _repository.FindComponentByExternalId(dataSource, externalId, _sigmaFile);
                    bool isNewElement = componentByExternalId.Component == null;

                    ComponentElement component = null;
                    // Itemized elements reuse their existing component so a re-export updates it
                    // in place. Aggregated elements always start from a new component that is
                    // later either attached as new or merged into an existing one.
                    if (revitImportElement.Itemize)
                    {
                        if (isNewElement)
                        {
                            component = _repository.CreateComponent();
                            component.SetQuantity(0.0);
                        }
                        else
                        {
                            component = componentByExternalId.Component;
                        }
                    }
                    else
                    {
                        component = _repository.CreateComponent();
                        component.SetQuantity(0.0);
                    }

                    // A non-empty existing name is saved and restored after
                    // PopulateSigmaComponent, so only new or unnamed components take the name it
                    // sets.
                    string tempName = component.Name.Value == null ? "" : component.Name.Value;

                    revitImportElement.PopulateSigmaComponent(component, revitDocument, _config, isProjectLibrary);

                    if (tempName.Length > 0)
                        component.Name.Value = tempName;

                    // Unit names are mapped through UnitTranslations, e.g. a unit produced as "m²"
                    // can be stored under another configured label.
                    if (component.Unit != null && _config.UnitTranslations.ContainsKey(component.Unit))
                        component.Unit = _config.UnitTranslations[component.Unit];

                    // An element is skipped here when it has zero regulated quantity and no
                    // formula, or when it lies in a non-primary design option; && binds tighter
                    // than ||, so either case alone skips. Skipped elements were already logged as
                    // exported but get no component.
                    if (component.GetRegulatedQuantity() == 0 && !component.HasFormula || element.DesignOption != null && !element.DesignOption.IsPrimary)
                        continue;

                    if (component.Unit != null && _config.UnitTranslations.ContainsKey(component.Unit))
                        component.Unit = _config.UnitTranslations[component.Unit];

                    // Number comes from the element cost reference parameter first; the object
                    // type reference only fills it when that left it empty.
                    if (_config.ElementCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
                    {
                        component.Number.Value = RevitUtilities.GetParameterValueFromElementOrType(element, _config.ElementCostReferenceParameter);
                    }

                    // if the object code is not set yet, use the object type cost reference parameter
                    if (string.IsNullOrEmpty(component.Number.Value) && _config.ObjectTypeCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
                    {
                        component.Number.Value = RevitUtilities.GetParameterValueFromElementOrType(element, _config.ObjectTypeCostReferenceParameter);
                    }

                    // Category and Operation are copied only when their parameters are configured.
                    if (_config.CategoryParameter.ParameterType != GroupByParameterType.Undefined)
                        component.Category = RevitUtilities.GetParameterValueFromElementOrType(element, _config.CategoryParameter);

                    if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
                        component.Operation = RevitUtilities.GetParameterValueFromElementOrType(element, _config.OperationParameter);

                    // if the element name is null, we use the category name so we at least see something in Sigma
                    if (string.IsNullOrEmpty(component.Name.Value) && element.Category != null)
                    {
                        component.Name.Value = string.Format("({0})", element.Category.Name);
                    }

                    // get parent component
                    ComponentElement parentComponent = FindOrCreateParentComponent(revitDocument, element, dataSource, component.Number.Value, isProjectLibrary, result);

                    double oldValue = 0.0;

                    // An aggregated element already recorded on a component but now producing a
                    // different unit (compared case-insensitively) loses its external id entry
                    // there. ParentComponent is cleared, so the element is merged afresh through
                    // the name-and-unit search below.
                    if (!revitImportElement.Itemize && componentByExternalId.ParentComponent != null && string.Compare(component.Unit, componentByExternalId.Component.Unit, true) != 0)
                    {
                        componentByExternalId.Component.ExternalData.Remove(new ExternalDataElementItem(dataSource.Id, externalId));
                        componentByExternalId.ParentComponent = null;
                    }

                    // Taken by itemized elements and by aggregated ones still attached to an
                    // existing component.
                    if (revitImportElement.Itemize || componentByExternalId.ParentComponent != null)
                    {
                        // put a new component under the parent
                        if (isNewElement)
                        {
                            // Only new components are attached; an existing itemized component
                            // already sits in the tree.
                            _repository.AddComponentToParent(component, parentComponent);
                        }

                        // Custom fields are written in full for itemized or new components. The
                        // external id is added only on creation, so re-exports do not repeat it,
                        // and never for a library.
                        if (revitImportElement.Itemize || isNewElement)
                        {
                            SetComponentCustomFields(element, component, revitDocument);

                            if (isNewElement && !isProjectLibrary)
                            {
                                component.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, externalId));
                            }
                        }
                        else
                        {
                            // Aggregated element already recorded on a component: its unregulated
                            // quantity is added there, e.g. stored 12.0 plus 3.5 gives 15.5, and
                            // its custom fields are merged. oldValue keeps the previous regulated
                            // quantity for rescaling material shares below.
                            ComponentElement oldComponent = componentByExternalId.Component;

                            if (!isProjectLibrary)
                            {
                                oldValue = oldComponent.GetRegulatedQuantity();
                                oldComponent.SetQuantity(oldComponent.QuantityUnregulated + component.QuantityUnregulated);
                            }
                            UpdateCustomFields(element, oldComponent, revitImportElement);
                            component = oldComponent;
                        }
                    }
                    else
                    {
                        // add to existing element area and increase quantity
                        // find the right parent component for this component an get or create a subcomponent of that parent
                        if (revitImportElement.ObjectType.AvailableGroupingParameters.Any())
                        {
                            component.Name.Value += FindOrCreateParentComponent(revitDocument, element, component, revitImportElement.ObjectType);
                        }

                        // Components under the parent are matched by name and unit: the first
                        // element creates the component and later ones add their quantity to it.
                        ComponentElement existingComponent = _repository.FindComponentByName(parentComponent, component.Name.Value, component.Unit);
                        if (existingComponent == null)
                        {
                            _repository.AddComponentToParent(component, parentComponent);
                            SetComponentCustomFields(element, component, revitDocument);
                        }
                        else
                        {
                            if (!isProjectLibrary)
                            {
                                oldValue = existingComponent.GetRegulatedQuantity();
                                existingComponent.SetQuantity(existingComponent.QuantityUnregulated + component.QuantityUnregulated);
                            }
                            UpdateCustomFields(element, existingComponent, revitImportElement);
                            component = existingComponent;
                        }

                        // Every merged element adds its own external id, so one aggregated
                        // component can carry many ids.
                        if (!isProjectLibrary)
                        {
                            component.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, externalId));
                        }
                    }

                    // A measurement rule value from the object type is stored as the
                    // Revit_Measurement_Rule custom field.
                    if (!string.IsNullOrEmpty(revitImportElement.ObjectType.MeasurementRuleCustomFieldValue))
                    {
                        _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Measurement_Rule", "Measurement Rule", revitImportElement.ObjectType.MeasurementRuleCustomFieldValue);
                    }

                    // The unit price comes from a parameter named "Cost" on the element or its
                    // type; a missing or unparsable value sets it to 0.
                    if (_config.UpdateCostPrice)
                    {
                        string unitCost = RevitUtilities.GetParameterValueFromElementOrType(element, new GroupByParameter(GroupByParameterType.NamedParameter, "Cost"));

                        double tempCost = 0.0;
                        double.TryParse(unitCost, out tempCost);

                        component.UnitPrice = tempCost;
                    }

                    // Materials and room finish components are built only for estimate files, not
                    // for a project library.
                    if (!isProjectLibrary)
                    {
                        RevitMaterialCollection materialCollection = new RevitMaterialCollection();
                        // GetMaterialIds(false) lists non-paint materials only, matching the false
                        // passed to GetMaterialArea below.
                        foreach (ElementId materialElementId in element.GetMaterialIds(false))
                        {
                            Material material = element.Document.GetElement(materialElementId) as Material;
                            if (material != null)
                            {
                                // Material settings are looked up on the object type by the
                                // material's element id; a material that is not configured, not
                                // exported or has no quantity field gets no child.
                                ExportConfiguration.ExportMaterial exportMaterial = revitImportElement.ObjectType.Materials[material.Id.IntegerValue];
                                if (exportMaterial == null || !exportMaterial.Export || exportMaterial.ExportQuantityField == ExportMaterialQuantityFields.Undefined)
                                {
                                    continue;
                                }

                                // Material children are identified by the name "Material: <name>"
                                // and reused when already present under the component.
                                string materialNameString = string.Format("Material: {0}", material.Name);
                                // try to find component with the material name we need to add
                                ComponentElement existingMaterialComponent = null;
                                if (component.Components != null)
                                {
                                    foreach (ComponentElement existingElement in component.Components)
                                    {
                                        if (existingElement.Name.Value == materialNameString)
                                        {
                                            existingMaterialComponent = existingElement;
                                            break;
                                        }
                                    }
                                }

                                // if it doesnt exist, create new
                                if (existingMaterialComponent == null)
                                {
                                    existingMaterialComponent = _repository.CreateComponent(component);
                                    existingMaterialComponent.SetQuantity(0.0);
                                    existingMaterialComponent.Name.Value = materialNameString;
                                }

                                double materialQuantity = 0.0;
                                // populate the real quantity
                                switch (exportMaterial.ExportQuantityField)
                                {
                                    // Area uses the document's area display unit unless the
                                    // material sets its own unit. The area from GetMaterialArea is
                                    // converted into that unit by Calculator, and the unit name is
                                    // translated like other units.
                                    case ExportMaterialQuantityFields.Area:
                                        ForgeTypeId displayUnitAreaType;
                                        if (exportMaterial.ExportUnit == ExportUnits.Default)
                                        {
                                            displayUnitAreaType = revitDocument.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId();
                                        }
                                        else
                                        {
                                            displayUnitAreaType = RevitUtilities.GetRevitDisplayUnitType(exportMaterial.ExportUnit);
                                        }
                                        existingMaterialComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(displayUnitAreaType);
                                        if (existingMaterialComponent.Unit != null && _config.UnitTranslations.ContainsKey(existingMaterialComponent.Unit))
                                            existingMaterialComponent.Unit = _config.UnitTranslations[existingMaterialComponent.Unit];
                                        // we have to convert the material quantity to a real quantity to store it in sigma
                                        materialQuantity = element.GetMaterialArea(materialElementId, false);
                                        materialQuantity = Calculator.ConvertRevitQuantityToRealQuantity(materialQuantity, displayUnitAreaType);

                                        break;
                                    // Volume follows the same rule with the document's volume
                                    // display unit and GetMaterialVolume.
                                    case ExportMaterialQuantityFields.Volume:
                                        ForgeTypeId displayUnitVolumeType;
                                        if (exportMaterial.ExportUnit == ExportUnits.Default)
                                        {
                                            displayUnitVolumeType = revitDocument.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId();
                                        }
                                        else
                                        {
                                            displayUnitVolumeType = RevitUtilities.GetRevitDisplayUnitType(exportMaterial.ExportUnit);
                                        }
                                        existingMaterialComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(displayUnitVolumeType);
                                        if (existingMaterialComponent.Unit != null && _config.UnitTranslations.ContainsKey(existingMaterialComponent.Unit))
                                            existingMaterialComponent.Unit = _config.UnitTranslations[existingMaterialComponent.Unit];
                                        // we have to convert the material quantity to a real quantity to store it in sigma
                                        materialQuantity = element.GetMaterialVolume(materialElementId);
                                        materialQuantity = Calculator.ConvertRevitQuantityToRealQuantity(materialQuantity, displayUnitVolumeType);
                                        break;
                                    default:
                                        throw new ApplicationException("Unknown export materials enum value");
                                }
                                // Material quantities are stored per unit of the parent. Itemized:
                                // 6 of material on a parent of quantity 3 gives 2. Aggregated: the
                                // previous share times the previous parent quantity plus this
                                // element's amount, over the new parent quantity, e.g. share 2 at
                                // old quantity 3 plus 4 new over quantity 5 gives (6+4)/5 = 2.
                                if (revitImportElement.Itemize)
                                    existingMaterialComponent.SetQuantity(materialQuantity / component.GetRegulatedQuantity());
                                else
                                    existingMaterialComponent.SetQuantity((oldValue * existingMaterialComponent.GetRegulatedQuantity() + materialQuantity) / component.GetRegulatedQuantity());

                                // populate keynote number if any
                                existingMaterialComponent.Number.Value = RevitUtilities.GetParameterValue(material.Parameters, "Keynote");
                            }
                        }

                        // Adjacent element entry 1 builds wall finish components and entry 2 a
                        // floor finish component, both only for rooms; other ids and non-room
                        // elements add nothing.
                        foreach (ExportConfiguration.ExportAdjacentElement adjElem in revitImportElement.ObjectType.AdjacentElements.Values)
                        {
                            if (!adjElem.Export)
                                continue;

                            switch (adjElem.Id)
                            {
                                // walls Area
                                case 1:
                                    // try to identify the room by id
                                    Room roomForWallArea = element as Room;
                                    if (roomForWallArea == null)
                                    {
                                        break;
                                    }

                                    // take the boundary location from the document's area and volume settings
                                    AreaVolumeSettings calculator = AreaVolumeSettings.GetAreaVolumeSettings(element.Document);
                                    // The boundary location read from the document settings is
                                    // carried into GetBoundarySegments through these options.
                                    SpatialElementBoundaryOptions opt = new SpatialElementBoundaryOptions();
                                    opt.SpatialElementBoundaryLocation = calculator.GetSpatialElementBoundaryLocation(SpatialElementType.Room);

                                    // sum all Walls bounding the room
                                    // iterate over the boundaries
                                    IList<IList<BoundarySegment>> boundarySegments = roomForWallArea.GetBoundarySegments(opt);
                                    if (boundarySegments != null && boundarySegments.Count > 0)
                                    {
                                        // mostly, a room has only one boundary loop
                                        foreach (IList<BoundarySegment> loop in boundarySegments)
                                        {
                                            if (loop == null || loop.Count == 0) continue;
                                            foreach (BoundarySegment seg in loop)
                                            {
                                                // Only segments bounded by walls count; other
                                                // boundary elements are skipped.
                                                Element wall = element.Document.GetElement(seg.ElementId);
                                                if (!(wall is Wall))
                                                {
                                                    continue;
                                                }

                                                // define the external id for the wall segment of this room
                                                string wallValueForWallArea = string.Format("{0}_{1}", externalId, seg.ElementId.IntegerValue);
                                                // the finish code is taken from the room
                                                string codeForWallArea = "";
                                                codeForWallArea = RevitUtilities.GetParameterValue(roomForWallArea, "Wall Finish Code");
                                                // otherwise the code configured for the adjacent element is used
                                                if (string.IsNullOrEmpty(codeForWallArea))
                                                    codeForWallArea = adjElem.Code;

                                                ComponentElement existingWallComponent = null;
                                                // An existing finish component is reused by that id.
                                                // Otherwise one is created under the room's folder
                                                // chain, built with the finish code as component
                                                // number, and it gets the pair id unless building a
                                                // library.
                                                ComponentSearchResult wallComponentByExternalId = _repository.FindComponentByExternalId(dataSource, wallValueForWallArea, _sigmaFile);
                                                if (wallComponentByExternalId.Component != null)
                                                    existingWallComponent = wallComponentByExternalId.Component;
                                                else
                                                {
                                                    ComponentElement parentComponentForWallArea = FindOrCreateParentComponent(revitDocument, roomForWallArea, dataSource, codeForWallArea, false, result);
                                                    existingWallComponent = _repository.CreateComponent(parentComponentForWallArea);
                                                    existingWallComponent.SetQuantity(0.0);
                                                    if (!isProjectLibrary)
                                                    {
                                                        existingWallComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, wallValueForWallArea));
                                                    }
                                                }

                                                // If the pair id is still a deletion candidate, it
                                                // is struck and the quantity restarts at zero. This
                                                // run's segment lengths therefore replace the old
                                                // total, while further segments of the same wall in
                                                // this run keep adding.
                                                if (result.ExternalIdListOfDeletedComponents.ContainsKey(wallValueForWallArea))
                                                {
                                                    RemoveExternalIdsForElement(result, revitDocument, wall, wallValueForWallArea);
                                                    existingWallComponent.SetQuantity(0.0);
                                                }

                                                existingWallComponent.Number.Value = codeForWallArea; // there will be only one Wall Finish Code anyway
                                                existingWallComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(wall, _config.CategoryParameter);
                                                existingWallComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(wall, _config.OperationParameter);
                                                existingWallComponent.Name.Value = RevitUtilities.GetElementName(wall, _config.TextFieldParameter);
                                                // The unit name comes from meters, and each segment
                                                // length is converted by Calculator into meters
                                                // before it is added.
                                                existingWallComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitTypeId.Meters);

                                                // the lengths of all segments of the same wall are summed up on the existing component
                                                existingWallComponent.SetQuantity(existingWallComponent.Amount + Calculator.ConvertRevitQuantityToRealQuantity(seg.GetCurve().Length, UnitTypeId.Meters));

                                                // Room and level names are stored as custom fields;
                                                // a null level writes nothing.
                                                SetOrCreateCustomField(_repository, _sigmaFile, existingWallComponent, "Revit_Room", "Room", roomForWallArea);
                                                SetOrCreateCustomField(_repository, _sigmaFile, existingWallComponent, "Revit_Level", "Level", roomForWallArea.Level);

                                                // extracting room height
                                                Parameter parameterWithRoomHeight = wall.get_Parameter(BuiltInParameter.ROOM_HEIGHT);
                                                if (parameterWithRoomHeight != null)
                                                    _repository.SetOrCreateCustomField(_sigmaFile, existingWallComponent, "Revit_RoomHeight", "Room Height", Calculator.ConvertRevitQuantityToRealQuantity(parameterWithRoomHeight.AsDouble(), UnitTypeId.Meters).ToString());
                                            }
                                        }
                                    }

                                    break;

                                // floor Area
                                case 2:
                                    // try to identify the room
                                    Room roomForFloorArea = element as Room;
                                    if (roomForFloorArea == null)
                                    {
                                        break;
                                    }

                                    // define the external id for the floor finish object
                                    string valueForFloor = string.Format("Floor_{0}", externalId);
                                    // the finish code is taken from the room
                                    string codeForFloor = "";
                                    codeForFloor = RevitUtilities.GetParameterValue(roomForFloorArea, "Floor Finish Code");
                                    // otherwise the code configured for the adjacent element is used
                                    if (string.IsNullOrEmpty(codeForFloor))
                                        codeForFloor = adjElem.Code;

                                    ComponentElement existingFloorComponent = null;
                                    ComponentSearchResult floorComponentByExternalId = _repository.FindComponentByExternalId(dataSource, valueForFloor, _sigmaFile);
                                    if (floorComponentByExternalId.Component != null)
                                        existingFloorComponent = floorComponentByExternalId.Component;
                                    else
                                    {
                                        ComponentElement parentComponentForFloorArea = FindOrCreateParentComponent(revitDocument, roomForFloorArea, dataSource, codeForFloor, false, result);
                                        existingFloorComponent = _repository.CreateComponent(parentComponentForFloorArea);
                                        existingFloorComponent.SetQuantity(0.0);
                                        if (!isProjectLibrary)
                                        {
                                            existingFloorComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, valueForFloor));
                                        }
                                    }

                                    // As for walls, a pending deletion for this id is struck when
                                    // found.
                                    if (result.ExternalIdListOfDeletedComponents.ContainsKey(valueForFloor))
                                    {
                                        RemoveExternalIdsForElement(result, revitDocument, roomForFloorArea, valueForFloor);
                                        existingFloorComponent.SetQuantity(0.0);
                                    }

                                    existingFloorComponent.Number.Value = codeForFloor;
                                    existingFloorComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(roomForFloorArea, _config.CategoryParameter);
                                    existingFloorComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(roomForFloorArea, _config.OperationParameter);

                                    existingFloorComponent.Name.Value = string.Format("{0} (Floor)", RevitUtilities.GetElementName(roomForFloorArea, _config.TextFieldParameter));
                                    existingFloorComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitTypeId.SquareMeters);
                                    // Unlike walls, the floor quantity is set rather than added:
                                    // it is the room area converted to square meters.
                                    existingFloorComponent.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(roomForFloorArea.Area, UnitTypeId.SquareMeters));

                                    SetOrCreateCustomField(_repository, _sigmaFile, existingFloorComponent, "Revit_Room", "Room", roomForFloorArea);
                                    SetOrCreateCustomField(_repository, _sigmaFile, existingFloorComponent, "Revit_Level", "Level", roomForFloorArea.Level);
                                    // extracting room height
                                    Parameter parameterWithRoomHeightForFloor = roomForFloorArea.get_Parameter(BuiltInParameter.ROOM_HEIGHT);
                                    if (parameterWithRoomHeightForFloor != null)
                                        _repository.SetOrCreateCustomField(_sigmaFile, existingFloorComponent, "Revit_RoomHeight", "Room Height", Calculator.ConvertRevitQuantityToRealQuantity(parameterWithRoomHeightForFloor.AsDouble(), UnitTypeId.Meters).ToString());

                                    break;
                            }
                        }
                    }

                    // check if the element we're just exporting has been previously recorded as deleted
                    if (!isProjectLibrary && !isNewDataSource) RemoveExternalIdsForElement(result, revitDocument, element, externalId);
                    i++;

                }
                // calculate quantity rule to track what's changed/updated
                _sigmaFile.Recalculate = true;
                // RecalculateSpecified marks the Recalculate flag as present so it is saved with
                // the file.
                _sigmaFile.RecalculateSpecified = true;

                // Cuts names at "; Type Name=", e.g. "Door; Type Name=900; " becomes "Door",
                // removing the grouping suffix added in the aggregated branch.
                if (_config.HideGroupingText)
                {
                    List<ComponentElement> allComponents = _repository.GetAllComponentsAsList(_sigmaFile);
                    foreach (ComponentElement component in allComponents)
                    {
                        Debug.WriteLine(component.Name1 + " : " + component.Name.Value);
                        if (component.Name.Value.Contains("Type Name"))
                        {
                            int index = component.Name.Value.IndexOf("; Type Name=");
                            component.Name.Value = component.Name.Value.Substring(0, index);
                        }
                    }
                }
                // SortBy is handed to the repository right before Save writes the whole file to
                // the output path.
                _repository.SortBy = _config.SortBy;
                _repository.Save(sigmaFileProvider, _sigmaFile);
            }
            finally
            {
                if (exportedObjectsFile != null)
                {
                    exportedObjectsFile.Close();
                    exportedObjectsFile.Dispose();
                }
                if (exportedObjectsDetailedFile != null)
                {
                    exportedObjectsDetailedFile.Close();
                    exportedObjectsDetailedFile.Dispose();
                }
                if (nonExportedObjectsFile != null)
                {
                    nonExportedObjectsFile.Close();
                    nonExportedObjectsFile.Dispose();
                }
                if (nonExportedObjectsDetailedFile != null)
                {
                    nonExportedObjectsDetailedFile.Close();
                    nonExportedObjectsDetailedFile.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Strikes ids from the deletion candidates: for each cost breakdown level, the folder key
        /// Id that GetElementInfoFromRevitParameter gives for this element, which is also the id
        /// stored on created folders, and then the given externalId. Missing keys are ignored, so
        /// repeated calls change nothing further.
        /// </summary>
        private void RemoveExternalIdsForElement(ExportResult result, Document document, Element element, string externalId)
        {
            // remove from notify deleted external ids
            // we have to check every grouping configured for the project
            foreach (ExportConfiguration.GroupByParameter configParameter in _config.CostBreakdownStructure)
            {
                RevitElementInfo revitElementInfo = GetElementInfoFromRevitParameter(document, element, configParameter);
                if (revitElementInfo != null)
                {
                    if (result.ExternalIdListOfDeletedComponents.ContainsKey(revitElementInfo.Id.ToString()))
                        result.ExternalIdListOfDeletedComponents.Remove(revitElementInfo.Id.ToString());
                }
            }

            if (result.ExternalIdListOfDeletedComponents.ContainsKey(externalId))
                result.ExternalIdListOfDeletedComponents.Remove(externalId);
        }

        /// <summary>
        /// Sets the custom field value for a specific component and also creates the dictionary element if it doesn't exist
        /// </summary>
        /// <param name="repository">Repository</param>
        /// <param name="file">File</param>
        /// <param name="component">Component</param>
        /// <param name="customFieldId">String used internally to identify the custom field</param>
        /// <param name="customFieldName">Display name for custom field</param>
        /// <param name="element">Sigma element revit element</param>
        public void SetOrCreateCustomField(SigmaFileRepository repository, SigmaFile file, ComponentElement component, string customFieldId, string customFieldName, Element element)
        {
            // A null element, such as a room without a level, writes nothing; otherwise the
            // element's Name becomes the value.
            if (element != null)
                repository.SetOrCreateCustomField(file, component, customFieldId, customFieldName, element.Name);
        }
        /// <summary>
        /// Gets the parameter object used in the exportMapping
        /// </summary>
        /// <param name="element">A Revit element</param>
        /// <param name="elementParamenters">Element parameters</param>
        /// <param name="mapping">A custom field name mapping consisting of {sigmaCustomFieldName, revitParameterName}</param>
        /// <returns></returns>
        private Parameter GetParameter(Element element, ParameterSet elementParamenters, string mapping)
        {
            // try to find parameters in the element
            Parameter parameter = RevitUtilities.GetParameterByName(elementParamenters, mapping);

            // try to find parameters in the element type
            if (parameter == null) parameter = RevitUtilities.GetParameterFromObjectTypeOrFamilySymbol(element, mapping);

            // Instance parameters take precedence over a type or family symbol parameter with the
            // same name; null when neither has one.
            return parameter;
        }

        /// <summary>
        /// Populate all the custom fields of the component using the Revit element
        /// </summary>
        /// <param name="element">Revit element</param>
        /// <param name="component">Sigma component</param>
        /// <param name="document">Revit document</param>
        private void SetComponentCustomFields(Element element, ComponentElement component, Document document)
        {
            // Mappings are refreshed per element first, so in export-all mode this element's own
            // parameter names are included.
            SetExportMappings(element);

            // get parameters from element
            ParameterSet elementParamenters = element.Parameters;

            // Set when a real parameter filled Revit_Family, so the FamilyInstance fallback for
            // the "Family" token in the same iteration does not overwrite it.
            bool familyVariableSet = false;

            foreach (KeyValuePair<string, string> mapping in exportMappings)
            {
                Parameter parameter = GetParameter(element, elementParamenters, mapping.Value);
                if (parameter != null)
                {
                    // The field id comes from the parameter's own name with spaces turned into
                    // underscores, e.g. "Fire Rating" becomes Revit_Fire_Rating; the display name
                    // comes from the mapping key.
                    string customFieldId = string.Format("Revit_{0}", parameter.Definition.Name.Replace(" ", "_"));

                    string parameterUnitType = "";

                    // Double parameters get their translated unit appended to the display name
                    // without a space, e.g. key "Width" with unit "mm" gives "Width(mm)".
                    if (parameter.StorageType == StorageType.Double)
                    {
                        parameterUnitType = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(parameter));
                        if (_config.UnitTranslations.ContainsKey(parameterUnitType))
                            parameterUnitType = _config.UnitTranslations[parameterUnitType];
                        parameterUnitType = string.Format("({0})", parameterUnitType);
                    }

                    string customFieldName = mapping.Key + (parameterUnitType != string.Empty ? parameterUnitType : "");
                    string parameterValue = GetParameterValue(element, parameter);

                    // check for existing custom field definition
                    Data.CustomFieldDefinition customFieldDefinition = _repository.GetCustomFieldDefinition(_sigmaFile, customFieldId);
                    // A value is written when the field already has a definition in the file or
                    // the value is non-empty. An empty value can therefore overwrite an existing
                    // field but never creates a new one.
                    if (customFieldDefinition != null || !string.IsNullOrEmpty(parameterValue))
                    {
                        if (string.Compare(customFieldId, "Revit_Family", StringComparison.InvariantCultureIgnoreCase) == 0)
                            familyVariableSet = true;

                        if (customFieldDefinition == null)
                            customFieldDefinition = _repository.CreateCustomFieldDefinition(_sigmaFile, customFieldId);

                        // The display name is reset on every write, so the last key and unit
                        // written for an id stay.
                        customFieldDefinition.DisplayName = customFieldName;

                        _repository.SetCustomFieldValue(component, customFieldId, parameterValue);
                    }
                }

                // special handling to populate a custom field with a static value
                if (mapping.Value.StartsWith("\"") && mapping.Value.EndsWith("\""))
                {
                    String fileFieldValue = mapping.Value.Trim().Substring(1, mapping.Value.Trim().Length - 2);
                    _repository.SetOrCreateCustomField(_sigmaFile, component, string.Format("Revit_{0}", mapping.Key.Replace(" ", "_")), mapping.Key, fileFieldValue);
                }

                // special handling to populate with element id
                if (mapping.Value.ToUpper().Equals("ID"))
                {
                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_ElementID", mapping.Key, element.Id.IntegerValue.ToString());
                }

                // special handling level
                if (mapping.Value.Equals("Level"))
                {
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_Level", mapping.Key, element.Document.GetElement(element.LevelId));
                }

                // special handling objectType
                if (mapping.Value.Equals("ObjectType"))
                {
                    ElementType objectType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_ObjectType", mapping.Key, objectType);
                }

                // special handling PhaseCreated
                if (mapping.Value.Equals("PhaseCreated"))
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_PhaseCreated", mapping.Key, element.Document.GetElement(element.CreatedPhaseId));

                // special handling PhaseDemolished
                if (mapping.Value.Equals("PhaseDemolished"))
                    SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_PhaseDemolished", mapping.Key, element.Document.GetElement(element.DemolishedPhaseId));

                // special handling category
                if (element.Category != null && mapping.Value.Equals("Category"))
                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Category", mapping.Key, element.Category.Name);

                // special handling direction
                if (mapping.Value.Equals("Direction"))
                {
                    // An Undefined direction leaves the field unwritten.
                    RevitUtilities.ElementDirection direction = RevitUtilities.GetDirectionForElement(element.Document, element);

                    if (direction != RevitUtilities.ElementDirection.Undefined)
                        _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Direction", mapping.Key, direction.ToString());
                }

                // Family and room tokens apply only to family instances; other elements get
                // nothing for them.
                if (familyInstanceParameters.Contains(mapping.Value))
                {
                    FamilyInstance funi = element as FamilyInstance;
                    if (funi != null)
                    {
                        // special handling family
                        if (mapping.Value.Equals("Family") && !familyVariableSet)
                            _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Family", mapping.Key, funi.Name);

                        // special handling room 
                        if (mapping.Value.Equals("Room"))
                        {
                            // Room, FromRoom and ToRoom reads are wrapped in try blocks; any
                            // exception just leaves the field unset.
                            try
                            {
                                if (funi.Room != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Room", mapping.Key, funi.Room.Name);

                                Room room = element as Room;
                                if (room != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Room", "Revit_Room", room.Name);
                            }
                            catch
                            {
                                // ignore exception for mono level item, for now
                            }
                        }

                        // special handling from room
                        if (mapping.Value.Equals("FromRoom"))
                        {
                            try
                            {
                                if (funi.FromRoom != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_FromRoom", mapping.Key, funi.FromRoom.Name);
                            }
                            catch
                            {
                                // ignore exception for mono level item, for now
                            }
                        }

                        // special handling to room
                        if (mapping.Value.Equals("ToRoom"))
                        {
                            try
                            {
                                if (funi.ToRoom != null)
                                    _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_ToRoom", mapping.Key, funi.ToRoom.Name);
                            }
                            catch
                            {
                                // ignore exception for mono level item, for now
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges a further element into a component that already has fields. Element ids are
        /// appended to Revit_ElementID as a list, e.g. "101" becomes "101, 205". Any other field
        /// whose stored value differs from this element's non-empty value becomes "Varies (Multiple
        /// instances)". Fields missing on the component are not created here.
        /// </summary>
        private void UpdateCustomFields(Element element, ComponentElement existingComponent, ImportElement.IRevitImportElement revitImportElement)
        {
            SetExportMappings(element);

            ParameterSet elementParamenters = element.Parameters;

            foreach (KeyValuePair<string, string> mapping in exportMappings)
            {
                // special handling to populate a custom field with element id
                string valueToInsert = null;
                if (mapping.Value.ToUpper() == "ID")
                {
                    valueToInsert = element.Id.IntegerValue.ToString();
                    // Only an existing Revit_ElementID field is extended; without one the id is
                    // not recorded.
                    CustomFieldValue customFieldValue = existingComponent.CustomFieldValues.Find(delegate (CustomFieldValue cfv) { return cfv.DefinitionId == "Revit_ElementID"; });
                    if (customFieldValue != null)
                        customFieldValue.Value += string.Format(", {0}", valueToInsert);
                }
                else
                {
                    Parameter parameter = GetParameter(element, elementParamenters, mapping.Value);
                    if (parameter != null)
                        valueToInsert = GetParameterValue(element, parameter);

                    // The field id is rebuilt from the parameter name as in
                    // SetComponentCustomFields. With no parameter, valueToInsert stays null and
                    // nothing changes.
                    CustomFieldValue customFieldValue = existingComponent.CustomFieldValues.Find(delegate (CustomFieldValue cfv) { return cfv.DefinitionId == string.Format("Revit_{0}", parameter?.Definition.Name.Replace(" ", "_")); });
                    // Equal values leave the field untouched, so identical instances keep their
                    // common value.
                    if (customFieldValue != null && !string.IsNullOrEmpty(valueToInsert) && string.Compare(valueToInsert, customFieldValue.Value) != 0)
                    {
                        customFieldValue.Value = "Varies (Multiple instances)";
                    }
                }
            }
        }

        /// <summary>
        /// Doubles are converted by Calculator into the parameter's display unit and rounded to two
        /// decimals, e.g. 1.2345 gives 1.23. The rounded number is formatted with the current
        /// culture; other storage types and null go to RevitUtilities.GetParameterValue.
        /// </summary>
        private static string GetParameterValue(Element element, Parameter parameter)
        {
            string returnValue;
            if (parameter != null && parameter.StorageType == StorageType.Double)
            {
                returnValue = Calculator.ConvertRevitQuantityToRealQuantity(parameter.AsDouble(), RevitUtilities.GetDisplayUnitTypeForParameter(parameter)).ToString(CultureInfo.InvariantCulture);
                double temp;
                // The invariant culture is used for the intermediate text so it parses back
                // reliably before rounding.
                if (double.TryParse(returnValue, NumberStyles.Any, CultureInfo.InvariantCulture, out temp))
                    returnValue = Math.Round(temp, 2).ToString();
            }
            else
            {
                returnValue = RevitUtilities.GetParameterValue(parameter);
            }
            return returnValue;
        }

        /// <summary>
        /// Determines which custom fields will be mapped and their order based on the export settings
        /// </summary>
        /// <param name="element">Element to be exported</param>
        private void SetExportMappings(Element element)
        {
            // In export-all mode the dictionary only grows. Each element adds its own parameter
            // names, then the standard tokens, the family tokens and the project parameters;
            // element-id and yes/no parameters are left out, and existing keys keep their first
            // value.
            if (_config.ExportAllParameters)
            {
                ParameterSet parameterSet = element.Parameters;
                foreach (Parameter parameter in parameterSet)
                {
                    if (parameter.Definition != null && parameter.StorageType != StorageType.ElementId &&
                        parameter.Definition.ParameterType != ParameterType.YesNo)
                    {
                        // Keys use underscores and values keep the real name, e.g. key Fire_Rating
                        // maps to "Fire Rating".
                        if (!exportMappings.ContainsKey(parameter.Definition.Name.Replace(" ", "_")))
                            exportMappings.Add(parameter.Definition.Name.Replace(" ", "_"), parameter.Definition.Name);
                    }
                }
                foreach (string standardParameter in standardParameters)
                {
                    if (!exportMappings.ContainsKey(standardParameter))
                        exportMappings.Add(standardParameter, standardParameter);
                }
                foreach (string familyInstanceParameter in familyInstanceParameters)
                {
                    if (!exportMappings.ContainsKey(familyInstanceParameter))
                        exportMappings.Add(familyInstanceParameter, familyInstanceParameter);
                }
                foreach (string projectParameter in projectParameters)
                {
                    if (!exportMappings.ContainsKey(projectParameter))
                        exportMappings.Add(projectParameter, projectParameter);
                }
            }
            else
            {
                // Otherwise the config's mapping dictionary is used as is, and the keys are shown
                // as display names.
                if (_config.CustomFieldMappings != null)
                    exportMappings = _config.CustomFieldMappings;
            }
        }
        /// <summary>
        /// Iterate through the parent element to match each component to where Sigma
        /// needs it to go. Get the parent this element belongs to 
        /// the parent hierarchy is built up based on grouping stored in config
        /// </summary>
        /// <param name="document">Revit Document</param>
        /// <param name="element">Revit element</param>
        /// <param name="dataSource">Revit data source</param>
        /// <param name="numberOfComponent">The number of the component, stored in the sigma.component.Number property</param>
        /// <param name="buildLibrary">Indicates if project library will be generated instead of an estimating file</param>
        /// <param name="exportResult">The result of the export</param>
        private ComponentElement FindOrCreateParentComponent(Document document, Element element, ExternalDataSource dataSource, string numberOfComponent, bool buildLibrary, ExportResult exportResult)
        {
            // grouping should generate a parent for this element
            ComponentElement parentComponent = _sigmaFile.RootComponent;
            // Walks the cost breakdown structure from the root, moving parentComponent one folder
            // down per entry. Entries that yield no info are skipped. groupByParameter keeps the
            // last entry after the loop, and the room branch below checks it.
            ExportConfiguration.GroupByParameter groupByParameter = null;
            for (int i = 0; i < _config.CostBreakdownStructure.Count; i++)
            {
                groupByParameter = _config.CostBreakdownStructure[i];

                RevitElementInfo revitElementInfo = GetElementInfoFromRevitParameter(document, element, groupByParameter);

                // missing data, null is returned rather then valid data of "No data"
                if (revitElementInfo == null)
                    continue;

                ComponentSearchResult componentSearchResult;
                // Number-based types derive the folder from numberOfComponent instead of from the
                // element's info.
                if (groupByParameter.ParameterType == ExportConfiguration.GroupByParameterType.ContainsNumber ||
                    groupByParameter.ParameterType == ExportConfiguration.GroupByParameterType.RegEx ||
                    groupByParameter.ParameterType == ExportConfiguration.GroupByParameterType.RegExAdv)
                {
                    componentSearchResult = new ComponentSearchResult { Component = null, ParentComponent = parentComponent };
                    // Without a number, a single placeholder folder "No <reference>" is found or
                    // created under the current parent, e.g. "No number" when the reference prints
                    // as empty.
                    if (string.IsNullOrEmpty(numberOfComponent))
                    {
                        revitElementInfo.Value = string.Format("No {0}",
                            string.IsNullOrEmpty(_config.ObjectTypeCostReferenceParameter.ToString())
                                ? "number"
                                : _config.ObjectTypeCostReferenceParameter.ToString());
                        revitElementInfo.Id = 0;
                        componentSearchResult.Component = _repository.FindOrCreateComponent(revitElementInfo.Value,
                            parentComponent);
                    }
                    else
                    {
                        // RegEx values read "search;result". Each part loses its first and last
                        // character, e.g. '^(\d\d)';'$1' turns number "21.30" into "21".
                        if (groupByParameter.ParameterType == ExportConfiguration.GroupByParameterType.RegEx)
                        {
                            string[] regexPattern = groupByParameter.Value.Split(';');
                            if (regexPattern.Length == 2)
                            {
                                string searchPattern = regexPattern[0].Substring(1, regexPattern[0].Length - 2);
                                string resultPattern = regexPattern[1].Substring(1, regexPattern[1].Length - 2);

                                Regex testRegEx = new Regex(searchPattern);
                                Match testMatch = testRegEx.Match(numberOfComponent);

                                for (int groupNumber = 0; groupNumber < testMatch.Groups.Count; groupNumber++)
                                {
                                    string groupName = testRegEx.GroupNameFromNumber(groupNumber);
                                    // Each group is substituted by its name, which is its number
                                    // for unnamed groups, e.g. $1 for the first group and $0 for
                                    // the whole match.
                                    resultPattern = resultPattern.Replace("$" + groupName, testMatch.Groups[groupNumber].Value);
                                }
                                revitElementInfo.Value = resultPattern;
                            }

                            revitElementInfo.Id = 0;
                            // The folder is looked for anywhere below the parent by exact,
                            // case-insensitive number or name; when none is found, the block after
                            // this chain creates it.
                            RecursivelyFindComponentByNumberOrText(parentComponent, revitElementInfo.Value, true, ref componentSearchResult.Component);
                        }
                        else if (groupByParameter.ParameterType == ExportConfiguration.GroupByParameterType.RegExAdv)
                        {
                            // RegExAdv values read "parameter;search;result". The search runs on
                            // that named parameter's value, with its display unit, instead of on
                            // the component number.
                            string[] regexPattern = groupByParameter.Value.Split(';');
                            if (regexPattern.Length == 3)
                            {
                                string searchPattern = regexPattern[1].Substring(1, regexPattern[1].Length - 2);
                                string resultPattern = regexPattern[2].Substring(1, regexPattern[2].Length - 2);

                                ExportConfiguration.GroupByParameter baseParameter = new ExportConfiguration.GroupByParameter(ExportConfiguration.GroupByParameterType.NamedParameter) { Value = regexPattern[0] };
                                numberOfComponent = GetElementInfoFromRevitParameter(document, element, baseParameter).Value;

                                Regex testRegEx = new Regex(searchPattern);
                                Match testMatch = testRegEx.Match(numberOfComponent);

                                for (int groupNumber = 0; groupNumber < testMatch.Groups.Count; groupNumber++)
                                {
                                    string groupName = testRegEx.GroupNameFromNumber(groupNumber);
                                    resultPattern = resultPattern.Replace("$" + groupName, testMatch.Groups[groupNumber].Value);
                                }
                                revitElementInfo.Value = resultPattern;
                            }

                            revitElementInfo.Id = 0;
                            RecursivelyFindComponentByNumberOrText(parentComponent, revitElementInfo.Value, true, ref componentSearchResult.Component);
                        }
                        else
                        {
                            // Only direct children are tried: a child matches when its number
                            // occurs inside the component number or its name equals it,
                            // case-insensitively. For example, number "21.30.10" matches a child
                            // numbered "21.30".
                            revitElementInfo.Value = numberOfComponent;
                            revitElementInfo.Id = 0;
                            // start alphanumerical search for best matching component
                            string revitLowerCaseLabel = revitElementInfo.Value.ToLower();

                            // typically the Sigma code is a valid portion of Revit label
                            if (parentComponent.Components != null)
                            {
                                foreach (ComponentElement component in parentComponent.Components)
                                {
                                    if ((!string.IsNullOrEmpty(component.Number.Value) &&
                                         revitLowerCaseLabel.Contains(component.Number.Value.ToLower()) ||
                                         string.Compare(revitLowerCaseLabel, component.Name.Value,
                                             StringComparison.InvariantCultureIgnoreCase) == 0))
                                    {
                                        componentSearchResult.Component = component;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (groupByParameter.ParameterType == ExportConfiguration.GroupByParameterType.FixedText)
                {
                    // Fixed text folders are found or created directly under the current parent by
                    // the configured text.
                    componentSearchResult = new ComponentSearchResult { Component = _repository.FindOrCreateComponent(groupByParameter.Value, parentComponent), ParentComponent = parentComponent };
                }
                else if (buildLibrary)
                {
                    // Library builds match folders by name anywhere below the parent, since they
                    // carry no external ids.
                    componentSearchResult = _repository.FindComponentByNameRecusively(parentComponent, revitElementInfo.Value) ?? new ComponentSearchResult();
                }
                else
                {
                    // Try to find the sigma component by Revit ID 
                    componentSearchResult = _repository.FindComponentByExternalId(dataSource.Id, revitElementInfo.Id.ToString(), parentComponent);
                    // if the component doesn't exist by Revit ID, look for the Revit name recursively
                    if (componentSearchResult.Component == null)
                    {
                        componentSearchResult = _repository.FindComponentByNameRecusively(parentComponent, revitElementInfo.Value) ?? new ComponentSearchResult();
                    }
                }

                // if the child component was not its parent, create a new component and parent it
                if (componentSearchResult.Component == null)
                {
                    // Missing folders are created as lump-sum components (unit "sum", quantity 1)
                    // named after the key value.
                    parentComponent = _repository.CreateComponent(parentComponent);
                    parentComponent.Name.Value = revitElementInfo.Value;
                    parentComponent.Unit = "sum";
                    // we must set the quantity, as quantity is not known by custom dictionaries
                    parentComponent.SetQuantity(1.0);


                    // add to external data indicator if we are currently population the sigma file
                    if (!buildLibrary)
                    {
                        // Only folders taken from Revit values get an external id, namely the key
                        // Id such as a level's element id. This lets later exports find them by id
                        // and lets RemoveExternalIdsForElement strike them.
                        if (groupByParameter.ParameterType != ExportConfiguration.GroupByParameterType.FixedText
                            && groupByParameter.ParameterType != ExportConfiguration.GroupByParameterType.ContainsNumber
                            && groupByParameter.ParameterType != ExportConfiguration.GroupByParameterType.RegEx
                            && groupByParameter.ParameterType != ExportConfiguration.GroupByParameterType.RegExAdv
                            && !buildLibrary)
                            // don't export the content of special dictionaries
                            // don't export the fixed folders of special dictionaries
                            // only export folders derived directly from Revit fields
                            parentComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, revitElementInfo.Id.ToString()));
                    }
                }
                else
                {
                    // we found the component (either by its Revit element id or by its name)
                    parentComponent = componentSearchResult.Component;

                    // Regex-derived folders found by name get their name copied into an empty
                    // number, so later number searches match them.
                    if (groupByParameter.ParameterType == ExportConfiguration.GroupByParameterType.RegEx || groupByParameter.ParameterType == ExportConfiguration.GroupByParameterType.RegExAdv)
                    {
                        if (string.IsNullOrEmpty(parentComponent.Number.Value))
                        {
                            parentComponent.Number.Value = parentComponent.Name.Value;
                        }
                    }
                }
            }

            // add the room as a special branch of dictionaries based on the finish object
            if (element is Room && (groupByParameter == null ||
                                    (groupByParameter.ParameterType != ExportConfiguration.GroupByParameterType.ContainsNumber &&
                                     groupByParameter.ParameterType != ExportConfiguration.GroupByParameterType.FixedText &&
                                     groupByParameter.ParameterType != ExportConfiguration.GroupByParameterType.RegEx &&
                                     groupByParameter.ParameterType != ExportConfiguration.GroupByParameterType.RegExAdv)))
            {
                // define an id that can be reused if we're updating the file
                string roomValue = string.Format("Room_{0}", element.Id.IntegerValue);

                // try to find this room already
                ComponentSearchResult roomComponentByExternalId = _repository.FindComponentByExternalId(dataSource, roomValue, _sigmaFile);

                // An existing room folder is used wherever it sits in the file, even if the
                // grouping above now leads elsewhere.
                if (roomComponentByExternalId.Component != null)
                {
                    //already exists, use it as the new parent
                    RemoveExternalIdsForElement(exportResult, document, element, roomValue);
                    parentComponent = roomComponentByExternalId.Component;
                }
                else
                {
                    // not found, let's create it
                    parentComponent = _repository.CreateComponent(parentComponent);
                    parentComponent.Name.Value = element.Name;
                    parentComponent.Unit = "sum";
                    // we must set the quantity, as quantity is not known by custom dictionaries
                    parentComponent.SetQuantity(1.0);

                    // add to external data indicator if we are currently population the sigma file
                    if (!buildLibrary)
                    {
                        parentComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, roomValue));
                    }
                }
            }

            return parentComponent;
        }

        /// <summary>
        /// Builds a grouping suffix for an aggregated component's name from the object type's
        /// ParameterGroupings and stores it, without the leading "; ", as the
        /// Revit_Grouping_Interval_Match field. Each grouping adds "Param=Destination; ", where
        /// Destination is the first matching division, the element's own value for "$", or "No
        /// match". Example: Type Name with divisions A* and $ on type B2 gives "; Type Name=B2; ".
        /// </summary>
        private string FindOrCreateParentComponent(Document document, Element element, ComponentElement component, ExportConfiguration.ExportObjectType objectType)
        {
            string returnValue = "; ";
            for (int itemToGroupByInd = 0; itemToGroupByInd < objectType.ParameterGroupings.Count; itemToGroupByInd++)
            {
                // determine the item we're looking to group by (can be Type Name, Family Name, or a random parameter type)
                // and populate its value
                var itemToGroupBy = objectType.ParameterGroupings[itemToGroupByInd].Item1; // e.g. type name
                // Parameter values are read without display units, so numeric ones can be parsed
                // as floats below.
                RevitElementInfo itemToGroupByResult = GetElementInfoFromRevitParameter(document, element, new ExportConfiguration.GroupByParameter(itemToGroupBy.Definition.Name), false);

                string groupingDestination = "";
                string groupingDestinationValue = "";
                int? groupingDestinationInd = null;
                for (int groupValueInd = 0; groupValueInd < objectType.ParameterGroupings[itemToGroupByInd].Item2.Count; groupValueInd++)
                {
                    // each item refers to a possible value coming in from Revit, as Type Name = 1x1x1 Casement, or Cabinets Base Blind Corner, or Attached Column
                    string itemDevision = objectType.ParameterGroupings[itemToGroupByInd].Item2[groupValueInd];
                    groupingDestination = objectType.ParameterGroupings[itemToGroupByInd].Item1.Definition.Name;

                    // case 1 - the value we're looking at active Type Name
                    if (itemToGroupBy.Definition.Name.Equals("Type Name",
                        StringComparison.CurrentCultureIgnoreCase))
                    {
                        ElementType elementType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                        var typeName = elementType == null ? "" : elementType.Name;

                        // A division containing "*" is a wildcard pattern, "$" accepts any value
                        // and keeps the element's own, and anything else must match exactly; the
                        // first matching division wins.
                        bool match = (itemDevision.Contains('*')
                                      ? WildcardMatch.EqualsWildcard(typeName, itemDevision, true)
                                      : itemDevision.Equals("$") || typeName.Equals(itemDevision));

                        groupingDestinationValue = typeName;

                        if (match)
                        {
                            groupingDestinationInd = groupValueInd;
                            break;
                        }
                    }
                    else if (itemToGroupBy.Definition.Name.Equals("Family Name",
                        StringComparison.CurrentCultureIgnoreCase))
                    {
                        // case 2 - the value we're looking at active Family Name
                        try
                        {
                            // The explicit cast throws for elements that are not family instances,
                            // and the catch then matches the division against the category name
                            // instead.
                            FamilyInstance funi = (FamilyInstance)element;

                            // A family instance without family data skips this division and tries
                            // the next.
                            if (funi?.Symbol?.Family == null)
                            {
                                continue;
                            }
                            else
                            {
                                bool match = (itemDevision.Contains('*')
                                              ? WildcardMatch.EqualsWildcard(funi.Symbol.Family.Name, itemDevision, true)
                                              : itemDevision.Equals("$") || funi.Symbol.Family.Name.Equals(itemDevision));

                                groupingDestinationValue = funi.Symbol.Family.Name;

                                if (match)
                                {
                                    groupingDestinationInd = groupValueInd;
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // not a family instance
                            bool match = (itemDevision.Contains('*')
                                          ? WildcardMatch.EqualsWildcard(element.Category.Name, itemDevision, true)
                                          : itemDevision.Equals("$") || element.Category.Name.Equals(itemDevision));

                            // The category name is kept as the value that a "$" division would
                            // use.
                            groupingDestinationValue = element.Category.Name;

                            if (match)
                            {
                                groupingDestinationInd = groupValueInd;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // case 3 - the value we're looking at is a Revit parameter, compared against a value, a wildcard or an interval
                        // e.g. Height<=15
                        switch (itemToGroupBy.Definition.ParameterType)
                        {
                            // A match sets the index, and the break after the switch ends the
                            // search; a failing division continues to the next one. Parameter
                            // types not listed end the search with no match.
                            case ParameterType.Integer:
                            case ParameterType.Number:
                            case ParameterType.Length:
                            case ParameterType.Area:
                            case ParameterType.Volume:
                            case (ParameterType)143:
                            case (ParameterType)172:
                            case (ParameterType)198:
                            case (ParameterType)224:
                            case (ParameterType)225:
                                // The value is parsed with float.Parse using the current culture,
                                // the same culture that GetParameterValue uses to format it.
                                float elementValue = float.Parse(itemToGroupByResult.Value);
                                if (itemDevision.Equals("*"))
                                {
                                    groupingDestinationInd = groupValueInd;
                                }
                                else if (itemDevision.Equals("$"))
                                {
                                    groupingDestinationValue = elementValue.ToString();
                                    groupingDestinationInd = groupValueInd;
                                }
                                else
                                {
                                    // An interval uses the first operator in this list that occurs
                                    // exactly once. "-", "<=" and ">=" mean the inclusive range
                                    // first..second, "<" and ">" the exclusive range, and "*"
                                    // leaves that end open. With value 12, "10-15" and "*<15"
                                    // match but "12<*" does not.
                                    var possibleConditions = new List<string> { "-", "<=", ">=", "<", ">" };
                                    string conditionUsed = "";

                                    foreach (string possibleCondition in possibleConditions)
                                    {
                                        const int validNumberOfOccurances = 1;
                                        var occurances = new Regex(Regex.Escape(possibleCondition))
                                            .Matches(itemDevision)
                                            .Count;

                                        if (occurances == validNumberOfOccurances)
                                        {
                                            conditionUsed = possibleCondition;
                                            break;
                                        }
                                    }

                                    // Splitting on the chosen operator gives the lower bound in
                                    // splits[0] and the upper bound in splits[1].
                                    var splits = itemDevision.Split(new[] { conditionUsed }, StringSplitOptions.None);

                                    bool isInInterval = false;
                                    string firstValue;
                                    string secondValue;
                                    switch (conditionUsed)
                                    {
                                        case "-":
                                        case "<=":
                                            firstValue = splits[0];
                                            secondValue = splits[1];
                                            if (firstValue.Equals("*"))
                                                isInInterval = elementValue <= float.Parse(secondValue);
                                            else if (secondValue.Equals("*"))
                                                isInInterval = elementValue >= float.Parse(firstValue);
                                            else
                                                isInInterval = elementValue <= float.Parse(secondValue) && elementValue >= float.Parse(firstValue);
                                            break;
                                        case ">=":
                                            firstValue = splits[0];
                                            secondValue = splits[1];
                                            if (secondValue.Equals("*"))
                                                isInInterval = elementValue >= float.Parse(firstValue);
                                            else if (firstValue.Equals("*"))
                                                isInInterval = elementValue <= float.Parse(secondValue);
                                            else
                                                isInInterval = elementValue >= float.Parse(firstValue) && elementValue <= float.Parse(secondValue);
                                            break;
                                        case "<":
                                            firstValue = splits[0];
                                            secondValue = splits[1];
                                            if (firstValue.Equals("*"))
                                                isInInterval = elementValue < float.Parse(secondValue);
                                            else if (secondValue.Equals("*"))
                                                isInInterval = elementValue > float.Parse(firstValue);
                                            else
                                                isInInterval = elementValue < float.Parse(secondValue) && elementValue > float.Parse(firstValue);
                                            break;
                                        case ">":
                                            firstValue = splits[0];
                                            secondValue = splits[1];
                                            if (secondValue.Equals("*"))
                                                isInInterval = elementValue > float.Parse(firstValue);
                                            else if (firstValue.Equals("*"))
                                                isInInterval = elementValue < float.Parse(secondValue);
                                            else
                                                isInInterval = elementValue > float.Parse(firstValue) && elementValue < float.Parse(secondValue);
                                            break;
                                        default:
                                            isInInterval = false;
                                            break;
                                    }

                                    // A value outside the interval moves on to the next division.
                                    if (!isInInterval)
                                        continue;

                                    groupingDestinationInd = groupValueInd;
                                }
                                break;

                            // Text parameters compare their raw value: "$" keeps it, "*" patterns
                            // match as wildcards, anything else must be equal.
                            case ParameterType.Invalid:
                            case ParameterType.Text:
                                if (itemDevision.Equals("$"))
                                {
                                    groupingDestinationValue = itemToGroupByResult.Value;
                                    groupingDestinationInd = groupValueInd;
                                }
                                else
                                {
                                    bool checkMatch = (itemDevision.Contains('*')
                                              ? WildcardMatch.EqualsWildcard(itemToGroupByResult.Value, itemDevision, true)
                                              : itemToGroupByResult.Value.Equals(itemDevision));

                                    if (!checkMatch)
                                        continue;

                                    groupingDestinationInd = groupValueInd;
                                }
                                break;
                        }

                        // the evaluation of this parameter stops here
                        break;
                    }
                }

                // The chosen division becomes the destination text, "$" is replaced by the
                // captured value, and no match reads "No match".
                string groupingDestinationIndex = groupingDestinationInd.HasValue
                    ? objectType.ParameterGroupings[itemToGroupByInd].Item2[groupingDestinationInd.Value]
                    : "No match";

                groupingDestinationIndex = groupingDestinationIndex.Equals("$")
                    ? groupingDestinationValue
                    : groupingDestinationIndex;

                groupingDestination = string.IsNullOrEmpty(groupingDestination)
                    ? objectType.ParameterGroupings[itemToGroupByInd].Item1.Definition.Name
                    : groupingDestination;

                returnValue = returnValue + groupingDestination + "=" + groupingDestinationIndex + "; ";
            }

            returnValue.Trim().TrimEnd(';');

            // Substring(2) drops the leading "; ", e.g. the stored field reads "Type Name=B2; ".
            _repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Grouping_Interval_Match", "Revit_GroupMatch", returnValue.Substring(2));

            return returnValue;
        }

        #region Search methods

        /// <summary>
        /// Recursively search for a component having a specific number and with its name included in the Revit name
        /// </summary>
        /// <param name="parentComponent">Component we start the search from</param>
        /// <param name="searchFor">Key we search against</param>
        /// <param name="matchWholeText">If we need to consider name or number exclusively, or name and number on the same child component</param>
        /// <param name="foundComponent">Component that we found</param>
        private void RecursivelyFindComponentByNumberOrText(ComponentElement parentComponent, string searchFor, bool matchWholeText, ref ComponentElement foundComponent)
        {
            // Direct children are tested before any grandchildren. When none matches, every
            // child's subtree is searched in turn, and each hit assigns foundComponent.
            if (parentComponent == null || parentComponent.Components == null) return;

            foreach (var component in parentComponent.Components)
            {
                if (matchWholeText)
                {
                    // Whole-text mode: exact, case-insensitive match on number or name.
                    if (string.Compare(component.Number.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(component.Name.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        foundComponent = component;
                        return;
                    }
                }
                else
                {
                    // Partial mode: a child matches when its number is contained in the search
                    // text or its name equals the text.
                    string revitLowerCaseLabel = searchFor.ToLower();

                    // typically the Sigma code is a valid portion of Revit label
                    if ((!string.IsNullOrEmpty(component.Number.Value) && revitLowerCaseLabel.Contains(component.Number.Value.ToLower())) ||
                        (string.Compare(revitLowerCaseLabel, component.Name.Value, StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        foundComponent = component;
                        return;
                    }
                }
            }

            foreach (var component in parentComponent.Components)
                RecursivelyFindComponentByNumberOrText(component, searchFor, matchWholeText, ref foundComponent);
        }

        #endregion

        /// <summary>
        /// Depth-first over the whole tree, each external id stored under dataSourceId is added
        /// once together with its component's name; for an id stored twice, the first component
        /// found is kept.
        /// </summary>
        private static void FillListOfExternalIds(Dictionary<string, ExportResult.DeletedComponent> listOfExternalIds, string dataSourceId, ComponentElement sourceComponent)
        {
            // create a temporary collection of deleted components
            foreach (ExternalDataElementItem externalData in sourceComponent.ExternalData)
            {
                if (externalData.DataSourceId == dataSourceId && !listOfExternalIds.ContainsKey(externalData.ExternalId))
                    listOfExternalIds.Add(externalData.ExternalId, new ExportResult.DeletedComponent(externalData.DataSourceId, externalData.ExternalId, sourceComponent.Name.Value));
            }
            foreach (ComponentElement subComponent in sourceComponent.Components)
            {
                FillListOfExternalIds(listOfExternalIds, dataSourceId, subComponent);
            }
        }

        /// <summary>
        /// Turns one cost breakdown entry into the folder key for an element. Element-backed values
        /// use the backing element's id and name, and text values use their own hash as Id.
        /// Placeholders such as "(No Level)" group all elements lacking the value in one folder.
        /// Undefined and unknown types give null, which callers skip.
        /// </summary>
        private RevitElementInfo GetElementInfoFromRevitParameter(Document document, Element element, ExportConfiguration.GroupByParameter configParameter, bool includeDisplayUnit = true)
        {
            switch (configParameter.ParameterType)
            {
                case GroupByParameterType.Undefined:
                    return null;
                case GroupByParameterType.Level:
                    // Stairs are recognised by their localized category label and take their level
                    // from the base level parameter, also found by its localized label.
                    string test = LabelUtils.GetLabelFor(BuiltInCategory.OST_Stairs);
                    if (string.Compare(element.Category.Name, test, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        string parameterName = LabelUtils.GetLabelFor(BuiltInParameter.STAIRS_BASE_LEVEL);
                        Parameter levelParameter = RevitUtilities.GetParameterByName(element, parameterName);
                        if (levelParameter == null)
                        {
                            const string returnValue = "(No Level)";
                            return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                        }

                        ElementId elementId = levelParameter.AsElementId();
                        Level level = document.GetElement(elementId) as Level;

                        if (level == null)
                        {
                            const string returnValue = "(No Level)";
                            return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                        }
                        return new RevitElementInfo(level.Id.IntegerValue, level.Name);
                    }
                    else
                    {
                        // -1 is the integer value of an invalid element id, so such elements land
                        // in "(No Level)".
                        if (element.LevelId == null || element.LevelId.IntegerValue == -1)
                        {
                            const string returnValue = "(No Level)";
                            return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                        }
                        else
                        {
                            return new RevitElementInfo(element.LevelId.IntegerValue, element.Document.GetElement(element.LevelId).Name);
                        }
                    }
                case GroupByParameterType.Category:
                    if (element.Category == null)
                    {
                        const string returnValue = "(No Category)";
                        return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                    }
                    else
                    {
                        return new RevitElementInfo(element.Category.Id.IntegerValue, element.Category.Name);
                    }
                case GroupByParameterType.Group:
                    if (element.GroupId == null || element.GroupId == ElementId.InvalidElementId)
                    {
                        const string returnValue = "(No Group)";
                        return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                    }
                    else
                    {
                        return new RevitElementInfo(element.GroupId.IntegerValue, element.Document.GetElement(element.GroupId).Name);
                    }
                case GroupByParameterType.ObjectType:
                    ElementType objectType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                    if (objectType == null)
                    {
                        const string returnValue = "(No ObjectType)";
                        return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                    }
                    else
                    {
                        return new RevitElementInfo(objectType.Id.IntegerValue, objectType.Name);
                    }
                case GroupByParameterType.PhaseCreated:
                    if (element.CreatedPhaseId == null || element.CreatedPhaseId == ElementId.InvalidElementId)
                    {
                        const string returnValue = "(No PhaseCreated)";
                        return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                    }
                    else
                    {
                        return new RevitElementInfo(element.CreatedPhaseId.IntegerValue, element.Document.GetElement(element.CreatedPhaseId).Name);
                    }
                case GroupByParameterType.PhaseDemolished:
                    if (element.DemolishedPhaseId == null || element.DemolishedPhaseId == ElementId.InvalidElementId)
                    {
                        const string returnValue = "(No PhaseDemolished)";
                        return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                    }
                    else
                    {
                        return new RevitElementInfo(element.DemolishedPhaseId.IntegerValue, element.Document.GetElement(element.DemolishedPhaseId).Name);
                    }
                case GroupByParameterType.Family:
                    FamilyInstance funi = element as FamilyInstance;
                    if (funi == null || funi.Symbol == null || funi.Symbol.Family == null)
                    {
                        const string returnValue = "(No Family)";
                        return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                    }
                    else
                    {
                        return new RevitElementInfo(funi.Symbol.Family.Id.IntegerValue, funi.Symbol.Family.Name);
                    }
                case GroupByParameterType.NamedParameter:
                    // Looks on the instance first, then on the type. Doubles get their display
                    // unit appended unless includeDisplayUnit is false, e.g. "2.4 m", and an empty
                    // result becomes "(No <label>)".
                    string parameterLabel = configParameter.Value;

                    // look for the parameter on the element first, then on its type
                    Parameter parameter = RevitUtilities.GetParameterByName(element.Parameters, parameterLabel);

                    if (parameter == null)
                    {
                        ElementType elementType = element.Document.GetElement(element.GetTypeId()) as ElementType;

                        if (elementType == null)
                        {
                            string returnValue = string.Format("(No {0})", parameterLabel);
                            return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                        }

                        parameter = RevitUtilities.GetParameterByName(elementType.Parameters, parameterLabel);

                        if (parameter == null)
                        {
                            string returnValue = string.Format("(No {0})", parameterLabel);
                            return new RevitElementInfo(returnValue.GetHashCode(), returnValue);
                        }

                    }

                    string parameterValue = GetParameterValue(element, parameter);

                    // Add formatted units to parameter if storagetype is double
                    if (parameter.StorageType == StorageType.Double)
                    {
                        string parameterUnitType = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(parameter));
                        if (_config.UnitTranslations.ContainsKey(parameterUnitType))
                            parameterUnitType = _config.UnitTranslations[parameterUnitType];
                        parameterValue = includeDisplayUnit ? string.Format("{0} {1}", parameterValue, parameterUnitType) : string.Format("{0}", parameterValue);
                    }

                    if (string.IsNullOrEmpty(parameterValue))
                        parameterValue = string.Format("(No {0})", parameterLabel);

                    return new RevitElementInfo(parameterValue.GetHashCode(), parameterValue);

                // One double quote is removed at each end when present, then spaces are trimmed,
                // e.g. "Site works" in quotes gives Site works.
                case GroupByParameterType.FixedText:
                    string parValue = configParameter.Value.Trim();

                    // add first proof for adding only one quotation mark at the beginning or at the end of the given string
                    if (parValue.StartsWith("\""))
                        parValue = parValue.Substring(1, parValue.Length - 1);

                    if (parValue.EndsWith("\""))
                        parValue = parValue.Substring(0, parValue.Length - 1);

                    parValue = parValue.Trim();
                    return new RevitElementInfo(parValue.GetHashCode(), parValue);
                case GroupByParameterType.ContainsNumber:
                case GroupByParameterType.RegEx:
                case GroupByParameterType.RegExAdv:
                    // Id 0 with a null value; FindOrCreateParentComponent fills both in for these
                    // types.
                    return new RevitElementInfo(0, null);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Formats a grouping parameter's value and tags it: number-like types with their unit for
        /// doubles, text types trimmed. Any other parameter type gives null.
        /// </summary>
        private GroupElementInfo GetElementInfoFromRevitParameter(Element element, Parameter groupingParameter)
        {
            string parameterValue = GetParameterValue(element, groupingParameter);

            switch (groupingParameter.Definition.ParameterType)
            {
                case ParameterType.Integer:
                case ParameterType.Number:
                case ParameterType.Length:
                case ParameterType.Area:
                case ParameterType.Volume:
                case ParameterType.Angle:
                case (ParameterType)143:
                case (ParameterType)172:
                case (ParameterType)198:
                case (ParameterType)224:
                case (ParameterType)225:
                    // Add formatted units to parameter if storagetype is double
                    if (groupingParameter.StorageType == StorageType.Double)
                    {
                        string parameterUnitType = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(groupingParameter));
                        if (_config.UnitTranslations.ContainsKey(parameterUnitType))
                            parameterUnitType = _config.UnitTranslations[parameterUnitType];
                        parameterValue = string.Format("{0} {1}", parameterValue, parameterUnitType);
                    }
                    if (string.IsNullOrEmpty(parameterValue))
                        parameterValue = string.Format("(No {0})", groupingParameter);
                    return new GroupElementInfo(parameterValue.GetHashCode(), parameterValue, CustomParameterType.Number);

                // Text values are trimmed so leading or trailing spaces do not create separate
                // groups.
                case ParameterType.Text:
                    parameterValue = parameterValue.Trim();
                    return new GroupElementInfo(parameterValue.GetHashCode(), parameterValue, CustomParameterType.Text);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Reloads the file from disk into _sigmaFile, removes each listed component (found by data
        /// source and external id) from its parent's children, and saves it back. Entries that are
        /// not found, or are found without a parent, are left alone.
        /// </summary>
        internal void DeleteComponentsFromSigmaFile(Dictionary<string, ExportResult.DeletedComponent> deletedComponents, string sigmaFileName)
        {
            XmlFileDataProvider sigmaFileProvider = new XmlFileDataProvider(sigmaFileName);
            _sigmaFile = _repository.Load(sigmaFileProvider);

            foreach (ExportResult.DeletedComponent deletedComponent in deletedComponents.Values)
            {
                ComponentSearchResult searchResult = _repository.FindComponentByExternalId(deletedComponent.DataSourceId, deletedComponent.ExternalId, _sigmaFile);
                if (searchResult != null && searchResult.ParentComponent != null)
                {
                    // Removing the component from the list also drops its whole subtree from the
                    // saved file.
                    searchResult.ParentComponent.Components.Remove(searchResult.Component);
                }
            }

            _repository.Save(sigmaFileProvider, _sigmaFile);
        }
    }
}
