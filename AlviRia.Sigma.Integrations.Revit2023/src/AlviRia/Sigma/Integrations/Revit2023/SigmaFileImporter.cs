/*
 * Copies values from a Sigma file back into parameters of Revit elements. Import loads the
 * configured file through the repository and finds the Revit data source that matches the active
 * document, first by project number and then by path. It then walks every non-type element of that
 * document. For each element the factory accepts, it looks up the component whose external id is
 * the element id and writes cost, description, standard deviation and mapped fields, each only
 * when its configuration flag is set. It returns how many elements had at least one parameter
 * write succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using AlviRia.Sigma.Model;

namespace AlviRia.Sigma.Integrations.Revit2023
{
    internal class SigmaFileImporter
    {
        private readonly SigmaFileRepository _repository;
        /// <summary>
        /// Starts as the repository's default file and is replaced by the loaded file on each
        /// Import call.
        /// </summary>
        private SigmaFile _sigmaFile;
        private readonly ExportConfiguration.ExportConfiguration _config;

        public SigmaFileImporter(ExportConfiguration.ExportConfiguration config)
        {
            _repository = new SigmaFileRepository();
            _sigmaFile = _repository.CreateDefaultSigmaFile();

            _config = config;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null commandData or progressBar,
        /// FileNotFoundException when the configured file is missing, and
        /// InvalidDataSourceException when no matching data source exists. The collector reads the
        /// active UI document, while doc is only passed to the element factory.
        /// </summary>
        public int Import(ExternalCommandData commandData, ProgressBarForm progressBar, Document doc)
        {
            int importedCount = 0;

            if (commandData == null)
            {
                throw new ArgumentNullException("commandData");
            }
            if (progressBar == null)
            {
                throw new ArgumentNullException("progressBar");
            }

            var exportResult = new ExportResult();
            var xmlDataProvider = new XmlFileDataProvider(_config.SigmaFileName);
            ExternalDataSource externalDataSource = null;

            if (!File.Exists(_config.SigmaFileName))
            {
                throw new FileNotFoundException();
            }

            // If Load returns null, externalDataSource stays null and the check below throws.
            _sigmaFile = _repository.Load(xmlDataProvider);

            if (_sigmaFile != null)
            {
                // Matching by project number takes priority; the document path is only tried when
                // no source carries this project number.
                externalDataSource = _repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "projectnumber", commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number, _sigmaFile);
                if (externalDataSource == null)
                {
                    externalDataSource = _repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "path", commandData.Application.ActiveUIDocument.Document.PathName, _sigmaFile);
                }
            }

            if (externalDataSource == null)
            {
                throw new InvalidDataSourceException();
            }

            FilteredElementCollector col = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);

            //Find elements from current document
            col.WhereElementIsNotElementType();

            IEnumerator<Element> elementEnumerator = col.GetEnumerator();

            //Adjust progress bar
            int elementCount = 0;
            // The enumerator is walked twice: this pass only counts elements so the progress bar
            // has a Maximum, and Reset below rewinds it for the import pass.
            while (elementEnumerator.MoveNext())
            {
                elementCount++;
            }

            progressBar.Maximum = elementCount;

            //Reset elementEnumerator since we have used it to count
            elementEnumerator.Reset();

            //Import
            while (elementEnumerator.MoveNext())
            {
                // Incremented for every element, including skipped ones, so the bar reaches the
                // Maximum counted above.
                progressBar.IncrementValue();

                bool updated = false;

                //Only Revit elements that can be mapped from Sigma should be processed
                var element = elementEnumerator.Current;

                if (element != null &&  ElementFactory.GetImportElement(element, _config, doc) != null)
                {
                    // The element id's integer form is the external id key, so id 312456 is looked
                    // up as "312456".
                    var elementId = element.Id.IntegerValue.ToString();
                    
                    var componentSearchResult = _repository.FindComponentByExternalId(externalDataSource,
                        elementId, _sigmaFile);

                    
                    // Elements with no matching component leave updated false and are not counted.
                    if (componentSearchResult.Component != null)
                    {
                        var component = componentSearchResult.Component;

                        #region Cost/Price

                        // The flag is tested first, so the parameter is not touched when it is
                        // off; only a write reported as successful marks the element updated.
                        if (_config.UpdateCostPrice && RevitUtilities.SetParameterValue(element, "Cost", component.UnitPrice.ToString()))
                        {
                            updated = true;
                        }

                        #endregion Cost/Price

                        #region Description

                        if (_config.UpdateDescription && RevitUtilities.SetParameterValue(element, "Description", component.Name.Value))
                        {
                            updated = true;
                        }

                        #endregion Description

                        #region Standard deviation

                        // The target parameter name comes from the configuration rather than a
                        // fixed name.
                        if (_config.UpdateStandardDeviation && RevitUtilities.SetParameterValue(element, _config.StandardDeviationParameter, component.StdSpread.Value.ToString()))
                        {
                            updated = true;
                        }

                        #endregion Standard deviation

                        #region SigmaFields

                        if (_config.UpdateSigmaFields)
                        {
                            // Each mapping key names a Sigma property or custom field display
                            // name, and its value names the Revit parameter to write.
                            foreach (var mapping in _config.ImportMappings)
                            {
                                var propertyExternalName = mapping.Key;

                                //if field is text then we have to use name (legacy)
                                if (mapping.Key == "Text")
                                {
                                    propertyExternalName = "Name";
                                }

                                var value = component.GetPropertyValue(propertyExternalName);
                                //if value is string then we have to import it. For now it is assumed that Unit, QuantityNotation is either string or blank
                                if (!String.IsNullOrEmpty(value))
                                {
                                    if (RevitUtilities.SetParameterValue(element, mapping.Value, value))
                                    {
                                        if (updated == false)
                                        {
                                            updated = true;
                                        }
                                    }
                                }
                                else //if string is empty then it means that we are dealing with either number, date or table reference value
                                {
                                    foreach (CustomFieldValue customField in component.CustomFieldValues)
                                    {
                                        // Fields whose DefinitionId has no definition in the
                                        // project data are skipped.
                                        var customFieldDefinition =
                                            _sigmaFile.ProjectData.CustomFieldDefinitions.Find(
                                                cf => cf.Id == customField.DefinitionId);

                                        if (customField != null && customFieldDefinition != null &&
                                            String.Compare(mapping.Key, customFieldDefinition.DisplayName, true) == 0)
                                        {
                                            if (RevitUtilities.SetParameterValue(element, mapping.Value, customField.Value))
                                            {
                                                if (updated == false)
                                                {
                                                    updated = true;
                                                }
                                            }
                                            // Stops at the first matching custom field even when
                                            // its write failed, so later fields with the same
                                            // display name are ignored.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        #endregion SigmaFields
                    }
                }

                // An element counts once no matter how many of its parameters were written.
                if (updated)
                {
                    importedCount++;
                }
            }

            return importedCount;
        }


    }
}
