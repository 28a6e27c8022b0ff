/*
 * Reads a Sigma XML file named in the export configuration and writes values from its components
 * back onto parameters of elements in the active Revit document. The importer first finds the
 * external data source that matches the current project, trying the project number and then the
 * document path, and stops with an exception if neither matches. It then walks every non-type
 * element, counting them first to size the progress bar. Each element is matched to a component by
 * its element id, and cost, description, standard deviation and mapped fields are applied
 * according to the configuration flags.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2022.ImportElement;
using AlviRia.Sigma.Model;
using System;
using System.IO;

namespace AlviRia.Sigma.Integrations.Revit2022
{
    class SigmaFileImporter
    {
        private SigmaFileRepository _repository;
        private SigmaFile _sigmaFile;
        private ExportConfiguration.ExportConfiguration _config;

        public SigmaFileImporter(ExportConfiguration.ExportConfiguration config)
        {
            _repository = new SigmaFileRepository();
            // This default file is only a placeholder, because Import replaces it with the loaded
            // file before reading anything.
            _sigmaFile = _repository.CreateDefaultSigmaFile();
            _config = config;
        }

        /// <summary>
        /// Returns how many elements had at least one parameter set. The elements come from the
        /// active UI document, while doc is only handed to ElementFactory. Both commandData and
        /// progressBar must be non-null, and the configured file must exist.
        /// </summary>
        public int Import(ExternalCommandData commandData, ProgressBarForm progressBar, Document doc)
        {
            int updatedCount = 0;

            if (commandData == null) throw new ArgumentNullException("commandData");
            if (progressBar == null) throw new ArgumentNullException("progressBar");

            var result = new ExportResult();
            var xmlDataProvider = new XmlFileDataProvider(_config.SigmaFileName);
            ExternalDataSource currentDataSource = null;
            // The file is checked before Load, so a missing file raises FileNotFoundException
            // rather than an error from the XML provider.
            if (!File.Exists(_config.SigmaFileName)) throw new FileNotFoundException();
            _sigmaFile = _repository.Load(xmlDataProvider);

            // If Load returns null, no lookup runs, currentDataSource stays null, and the check
            // below throws InvalidDataSourceException.
            if (_sigmaFile != null)
            {
                //try to load using projectnumber
                currentDataSource = _repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName,
                    "projectnumber", commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number, _sigmaFile);
                if (currentDataSource == null)
                {
                    //then fallback to the Path just in case..
                    currentDataSource = _repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName,
                        "path", commandData.Application.ActiveUIDocument.Document.PathName, _sigmaFile);
                }
            }

            if (currentDataSource == null) throw new InvalidDataSourceException();

            var familySymbols = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);
            familySymbols.WhereElementIsNotElementType();

            // The first pass only counts the elements so the progress bar maximum is known. The
            // enumerator is then reset and walked a second time to do the work.
            var enumerator = familySymbols.GetEnumerator();
            int count = 0;
            while (enumerator.MoveNext()) count++;

            progressBar.Maximum = count;

            enumerator.Reset();

            while (enumerator.MoveNext())
            {
                // The bar advances for every element, including ones that are skipped, so it ends
                // at the count set above.
                progressBar.IncrementValue();

                bool hasChanges = false;
                var element = enumerator.Current;
                if (element != null)
                {
                    var familySymbol = element as FamilySymbol;
                    var importElement = ElementFactory.GetImportElement(element, _config, doc);
                    if (importElement != null)
                    {
                        // The external id is the element's integer id written as text, so element
                        // id 12345 is looked up as "12345" within the chosen data source.
                        var elementId = element.Id.IntegerValue.ToString();
                        var searchResult = _repository.FindComponentByExternalId(currentDataSource, elementId, _sigmaFile);
                        // Elements with no matching component are left unchanged and are not
                        // counted.
                        if (searchResult.Component != null)
                        {
                            var component = searchResult.Component;
                            if (_config.UpdateCostPrice)
                            {
                                if (RevitUtilities.SetParameterValue(element, "Cost", component.UnitPrice.ToString()))
                                    hasChanges = true;
                            }
                            if (_config.UpdateDescription)
                            {
                                if (RevitUtilities.SetParameterValue(element, "Description", component.Name.Value))
                                    hasChanges = true;
                            }
                            if (_config.UpdateStandardDeviation)
                            {
                                if (RevitUtilities.SetParameterValue(element, _config.StandardDeviationParameter, component.StdSpread.Value.ToString()))
                                    hasChanges = true;
                            }
                            if (_config.UpdateSigmaFields)
                            {
                                foreach (var sigmaField in _config.ImportMappings)
                                {
                                    var key = sigmaField.Key;
                                    // A mapping keyed "Text" reads the component's "Name" property
                                    // instead.
                                    if (sigmaField.Key == "Text") key = "Name";
                                    var value = component.GetPropertyValue(key);

                                    // When the component property is null or empty, the code falls
                                    // back to custom fields. It sets the parameter from the first
                                    // custom field whose definition display name matches the
                                    // mapping key, ignoring case, and then stops searching.
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        if (RevitUtilities.SetParameterValue(element, sigmaField.Value, value))
                                        {
                                            if (!hasChanges) hasChanges = true;
                                        }
                                    }
                                    else
                                    {
                                        foreach (var customField in component.CustomFieldValues)
                                        {
                                            var customFieldDef = _sigmaFile.ProjectData.CustomFieldDefinitions.Find(cf => cf.Id == customField.DefinitionId);
                                            if (customField != null && customFieldDef != null)
                                            {
                                                if (String.Compare(sigmaField.Key, customFieldDef.DisplayName, true) == 0)
                                                {
                                                    if (RevitUtilities.SetParameterValue(element, sigmaField.Value, customField.Value))
                                                    {
                                                        if (!hasChanges) hasChanges = true;
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // An element adds one to the total no matter how many of its parameters changed.
                if (hasChanges) updatedCount++;
            }
            return updatedCount;
        }

        /// <summary>
        /// Sets a value according to the parameter's storage type. Double and Integer parameters
        /// are set only when the value is a boxed Double or Int32, so passing 5 for a Double
        /// parameter returns false without setting anything. String and all other storage types
        /// receive the value's ToString text.
        /// </summary>
        private bool SetParameter(Autodesk.Revit.DB.Parameter param, object parameterValue)
        {
            switch (param.StorageType)
            {
                case StorageType.Double:
                    if (parameterValue is Double)
                        return param.Set((Double)parameterValue);
                    break;
                case StorageType.Integer:
                    if (parameterValue is Int32)
                        return param.Set((int)parameterValue);
                    break;
                case StorageType.String:
                    return param.Set(parameterValue.ToString());
                case StorageType.None:
                case StorageType.ElementId:
                default:
                    return param.Set(parameterValue.ToString());
            }
            return false;
        }
    }
}
