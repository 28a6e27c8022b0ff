/*
 * Updates parameters of elements in the active Revit document from a Sigma file. Import loads the
 * file named in the configuration and finds the data source recorded for this document, first by
 * project number and then by document path. It then walks every non-type element and looks up the
 * matching component by the element's integer id. For each match it writes cost, description,
 * standard deviation and any configured field mappings, and returns how many elements had at least
 * one parameter written. SetParameterForElement and SetParameter together find a parameter on an
 * element's type by case-insensitive name and set it by storage type.
 */
namespace AlviRia.Sigma.Integrations.Revit2026
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using AlviRia.Sigma.Data;
    using AlviRia.Sigma.Integrations.Revit2026.ImportElement;
    using AlviRia.Sigma.Model;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The SigmaFileImporter.
    /// </summary>
    internal class SigmaFileImporter
    {
        /// <summary>
        /// The repository
        /// </summary>
        private SigmaFileRepository _repository;

        /// <summary>
        /// The sigma file
        /// </summary>
        private SigmaFile _sigmaFile;

        /// <summary>
        /// The export configuration
        /// </summary>
        private ExportConfiguration.ExportConfiguration _config;

        /// <summary>
        /// Initializes a new instance of the <see cref="SigmaFileImporter"/> class.
        /// </summary>
        /// <param name="config">The export configuration.</param>
        public SigmaFileImporter(ExportConfiguration.ExportConfiguration config)
        {
            _repository = new SigmaFileRepository();
            // Import replaces this value with the file loaded from the configured path, so the
            // repository must exist before this call and before Import.
            _sigmaFile = _repository.CreateDefaultSigmaFile();
            _config = config;
        }

        /// <summary>
        /// Imports the specified sigma file.
        /// </summary>
        /// <param name="commandData">The command data.</param>
        /// <param name="progressBar">The progress bar.</param>
        /// <returns></returns>
        public int Import(ExternalCommandData commandData, ProgressBarForm progressBar)
        {
            // Counts elements, not parameters: an element whose cost and description are both
            // written adds one.
            int alteredCount = 0;

            // Both arguments are checked before any file or document access. Revit only accepts
            // parameter changes inside an open transaction, and none is opened here, so the caller
            // has to have one open on the active document.
            if (commandData == null) throw new ArgumentNullException("commandData");
            if (progressBar == null) throw new ArgumentNullException("progressBar");

            ExportResult exportResult = new ExportResult();
            XmlFileDataProvider dataProvider = new XmlFileDataProvider(_config.SigmaFileName);
            ExternalDataSource dataSource = null;

            // A missing file raises FileNotFoundException before Load is tried, and no parameter
            // has been touched at that point.
            if (!File.Exists(_config.SigmaFileName)) throw new FileNotFoundException();

            // If Load returns null, no data source is searched for and the check below throws
            // InvalidDataSourceException.
            _sigmaFile = _repository.Load(dataProvider);

            if (_sigmaFile != null)
            {
                // The data source is matched on the Revit provider type plus a "projectnumber"
                // property equal to the active document's project number.
                dataSource = _repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "projectnumber", commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number, _sigmaFile);

                if (dataSource == null)
                {
                    // Fallback for when no source carries the current project number: the same
                    // provider type is matched on the document's full path, so a renumbered
                    // project is still found as long as the file path is unchanged.
                    dataSource = _repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "path", commandData.Application.ActiveUIDocument.Document.PathName, _sigmaFile);
                }
            }

            if (dataSource == null) throw new InvalidDataSourceException();

            // Collects every instance-level element in the active document; element types are
            // excluded here and never updated directly.
            FilteredElementCollector fElementCollector = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);
            fElementCollector.WhereElementIsNotElementType();

            // The enumerator is walked twice: once to count elements for the progress bar maximum,
            // then again after Reset to process them.
            IEnumerator fElementEnum = fElementCollector.GetEnumerator();

            int elementCount = 0;

            while (fElementEnum.MoveNext()) elementCount++;

            // The maximum equals the count from the first pass, and the loop below advances the
            // bar once per element, including skipped ones, so the bar ends exactly full.
            progressBar.Maximum = elementCount;
            fElementEnum.Reset();

            bool elementUpdated;
            Element currentElement;
            FamilySymbol fSymbol;
            IRevitImportElement revitImportElement;
            string revitElementId;
            ComponentSearchResult searchResult;
            ComponentElement sigmaElement;

            while (fElementEnum.MoveNext())
            {
                progressBar.IncrementValue();
                // The flag is reset for every element so that alteredCount counts each element at
                // most once.
                elementUpdated = false;
                currentElement = fElementEnum.Current as Element;

                if (currentElement != null)
                {
                    fSymbol = currentElement as FamilySymbol;

                    // A null wrapper means the configuration does not import this kind of element,
                    // and the element is skipped without any lookup.
                    revitImportElement = ElementFactory.GetImportElement(currentElement, _config, currentElement.Document);
                    if (revitImportElement != null)
                    {
                        // The lookup key is the element id's integer value as decimal text, for
                        // example id 4711 gives "4711".
                        revitElementId = currentElement.Id.IntegerValue.ToString();
                        searchResult = _repository.FindComponentByExternalId(dataSource, revitElementId, _sigmaFile);

                        if (searchResult.Component != null)
                        {
                            sigmaElement = searchResult.Component;

                            if (_config.UpdateCostPrice)
                            {
                                // Each update is guarded by its own configuration switch, and any
                                // single successful write marks the element as altered.
                                if (RevitUtilities.SetParameterValue(currentElement, "Cost", sigmaElement.UnitPrice.ToString())) elementUpdated = true;
                            }

                            if (_config.UpdateDescription)
                            {
                                if (RevitUtilities.SetParameterValue(currentElement, "Description", sigmaElement.Name.Value)) elementUpdated = true;
                            }

                            // Standard deviation is written only when the component actually has a
                            // spread value; a null StdSpread leaves the configured parameter
                            // unchanged.
                            if (_config.UpdateStandardDeviation && sigmaElement.StdSpread != null)
                            {
                                if (RevitUtilities.SetParameterValue(currentElement, _config.StandardDeviationParameter, sigmaElement.StdSpread.Value.ToString())) elementUpdated = true;
                            }

                            // ### Update Sigma fields ###

                            if (_config.UpdateSigmaFields)
                            {
                                string value;

                                foreach (KeyValuePair<string, string> mapping in _config.ImportMappings)
                                {
                                    string fieldName = mapping.Key;

                                    // The mapping key "Text" is read from the component's "Name"
                                    // property; every other key is used as the property name
                                    // unchanged.
                                    if (mapping.Key == "Text") fieldName = "Name";

                                    value = sigmaElement.GetPropertyValue(fieldName);

                                    // A null or empty property value falls back to the component's
                                    // custom fields. A mapping whose standard property is blank
                                    // can therefore be filled from a custom field with the same
                                    // display name.
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        if (RevitUtilities.SetParameterValue(currentElement, mapping.Value, value))
                                        {
                                            if (!elementUpdated)
                                            {
                                                elementUpdated = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (CustomFieldValue customField in sigmaElement.CustomFieldValues)
                                        {
                                            // The custom field's definition is looked up by id in
                                            // the project data, and its display name is compared
                                            // case-insensitively with the mapping key.
                                            CustomFieldDefinition cd = _sigmaFile.ProjectData.CustomFieldDefinitions.Find(cf => cf.Id == customField.DefinitionId);

                                            if (customField != null && cd != null && string.Compare(mapping.Key, cd.DisplayName, true) == 0)
                                            {
                                                if (RevitUtilities.SetParameterValue(currentElement, mapping.Value, customField.Value))
                                                {
                                                    if (!elementUpdated)
                                                    {
                                                        elementUpdated = true;
                                                    }
                                                }

                                                // Stops at the first custom field whose definition
                                                // name matches, even if writing its value failed.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (elementUpdated) alteredCount++;
            }

            return alteredCount;
        }

        /// <summary>
        /// Sets the parameter for element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="revitImportElement">The revit import element.</param>
        /// <param name="component">The component.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="parameterValue">The parameter value.</param>
        /// <returns></returns>
        private bool SetParameterForElement(Element element, IRevitImportElement revitImportElement, ComponentElement component, string parameterName, object parameterValue)
        {
            #region Parameter Log
            List<string> paramElementTypeId = new List<string>();

            List<string> paramFamilyInstance = new List<string>();

            List<string> paramFamilyTypeId = new List<string>();

            List<string> paramFamilyTypeSymbol = new List<string>();

            Dictionary<BuiltInParameter, string> paramFamily = new Dictionary<BuiltInParameter, string>();
            #endregion

            // Only family instances are routed to their family symbol; any other element is routed
            // to its element type from GetTypeId.
            FamilyInstance fInstance = element as FamilyInstance;

            ElementType eType = element.Document.GetElement(element.GetTypeId()) as ElementType;

            #region Attribute Log
            // Exceptions while listing parameter names, for example when the element is not a
            // family instance, are caught so the parameter search below still runs.
            try
            {
                foreach (Parameter p2 in element.Parameters)
                    paramElementTypeId.Add(p2.Definition.Name);

                foreach (Parameter p2 in fInstance.Parameters)
                    paramFamilyInstance.Add(p2.Definition.Name);

                foreach (Parameter p2 in eType.Parameters)
                    paramFamilyTypeId.Add(p2.Definition.Name);
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
            #endregion

            if (fInstance != null)
            {
                FamilySymbol fType = fInstance.Symbol;

                if (fType != null)
                {
                    // Log
                    foreach (Parameter p2 in eType.Parameters)
                        paramFamilyTypeSymbol.Add(p2.Definition.Name);

                    // For family instances the value is written to the matching type parameter on
                    // the symbol, so every instance of that type sees the change; instance
                    // parameters are not searched.
                    foreach (Parameter p3 in fType.Parameters)
                        if (string.Compare(p3.Definition.Name, parameterName, true) == 0)
                        {
                            return this.SetParameter(p3, parameterValue);
                        }
                }
            }
            else
            {
                if (eType != null)
                {
                    // Non-family elements are updated through their element type, matched by
                    // case-insensitive parameter name; the first match is set and its result
                    // returned.
                    foreach (Parameter p in eType.Parameters)
                        if (string.Compare(p.Definition.Name, parameterName, true) == 0)
                        {
                            return this.SetParameter(p, parameterValue);
                        }
                }
            }

            // Reached when no parameter on the searched type has the requested name.
            return false;
        }

        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <param name="parameterValue">The parameter value.</param>
        /// <returns></returns>
        private bool SetParameter(Parameter param, object parameterValue)
        {
            // Numeric parameters accept only a boxed value of exactly their type: a double 12.5
            // sets a Double parameter, but the string "12.5" or an int falls through and returns
            // false.
            switch (param.StorageType)
            {
                case StorageType.Double:
                    {
                        if (parameterValue is double)
                            return param.Set((double)parameterValue);

                        break;
                    }

                case StorageType.Integer:
                    {
                        if (parameterValue is int)
                            return param.Set((int)parameterValue);

                        break;
                    }

                case StorageType.String:
                    // String parameters accept any value through ToString, so a double 12.5 is
                    // stored as its current-culture text.
                    return param.Set(parameterValue.ToString());

                case StorageType.None:
                case StorageType.ElementId:
                default:
                    {
                        return param.Set(parameterValue.ToString());
                    }
            }

            // Reached only when a Double or Integer parameter receives a value of another type.
            return false;
        }
    }
}
