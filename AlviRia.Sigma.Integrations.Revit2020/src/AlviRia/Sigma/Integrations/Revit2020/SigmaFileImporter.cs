/*
 * Copies values from a Sigma XML file back onto the elements of the active Revit document. The
 * constructor prepares a repository and a default Sigma file. Import then loads the file named in
 * the export configuration and finds the Revit data source that matches the document, first by
 * project number and then by path. It looks up the component linked to each non-type element by
 * the element's id and writes cost, description, standard deviation and mapped fields through
 * RevitUtilities, each gated by a configuration flag. The two private helpers set a single named
 * parameter on the element's family symbol or type, converting the value according to the
 * parameter's storage type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Model;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2020.ImportElement;

namespace AlviRia.Sigma.Integrations.Revit2020
{
    /// <summary>
    /// Holds the state for one import: the repository used for lookups, the Sigma file being read,
    /// and the configuration whose flags and mappings decide what gets written.
    /// </summary>
    class SigmaFileImporter
    {
        SigmaFileRepository _repository;
        /// <summary>
        /// Starts as the repository's default file and is replaced by the loaded file in Import. If
        /// Load returns null, this becomes null and Import throws InvalidDataSourceException.
        /// </summary>
        SigmaFile _sigmaFile;

        ExportConfiguration.ExportConfiguration _config;

        public SigmaFileImporter(ExportConfiguration.ExportConfiguration config)
        {
            _repository = new SigmaFileRepository();
            _sigmaFile = _repository.CreateDefaultSigmaFile();
            _config = config;
        }

        /// <summary>
        /// Returns the number of elements that had at least one parameter written successfully, not
        /// the number of parameters. It throws ArgumentNullException for either null argument,
        /// FileNotFoundException when the configured file is absent, and InvalidDataSourceException
        /// when no matching data source is found.
        /// </summary>
        public int Import(ExternalCommandData commandData, ProgressBarForm progressBar)
        {
            int updated = 0;
            if (commandData == null)
                throw new ArgumentNullException("commandData");
            if (progressBar == null)
                throw new ArgumentNullException("progressBar");

            ExportResult exportResult = new ExportResult();

            // The provider is built before the existence check below, so a missing file is
            // reported by that check rather than by the load.
            XmlFileDataProvider dataProvider = new XmlFileDataProvider(_config.SigmaFileName);
            ExternalDataSource foundEDS = null;
            if (!File.Exists(_config.SigmaFileName))
                throw new FileNotFoundException();

            _sigmaFile = _repository.Load(dataProvider);
            if (_sigmaFile != null)
            {
                // The project number is tried first. The document path is only a fallback, so a
                // moved file still matches as long as its project number is unchanged.
                foundEDS = _repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "projectnumber", commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number, _sigmaFile);
                if (foundEDS == null)
                {
                    foundEDS = _repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "path", commandData.Application.ActiveUIDocument.Document.PathName, _sigmaFile);                    
                }
            }

            if (foundEDS == null)
                throw new InvalidDataSourceException();

            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);
            // Only instances are visited; type elements are excluded, so each placed element is
            // considered once.
            filteredElementCollector.WhereElementIsNotElementType();

            // The collector is walked twice, once to count and once to update, so that the
            // progress bar maximum equals the number of increments made in the second pass.
            IEnumerator<Element> elIterator = filteredElementCollector.GetEnumerator();
            int totalItems = 0;
            while (elIterator.MoveNext())
                totalItems++;

            progressBar.Maximum = totalItems;
            elIterator.Reset();

            while (elIterator.MoveNext())
            {
                progressBar.IncrementValue();
                bool revitObjectUpdated = false;
                Element e = elIterator.Current;
                if (e != null)
                {

                    FamilySymbol type = e as FamilySymbol;

                    // Elements for which the factory returns no import wrapper are skipped. Only
                    // the presence of the wrapper matters here.
                    IRevitImportElement ive = ElementFactory.GetImportElement(e, _config);

                    if (ive != null)
                    {
                        // Components are linked by the element's integer id written as a decimal
                        // string, so element id 123456 is looked up as "123456" within the found
                        // data source.
                        string guid = e.Id.IntegerValue.ToString();
                        ComponentSearchResult found = _repository.FindComponentByExternalId(foundEDS, guid, _sigmaFile);
                        if (found.Component != null)
                        {
                            ComponentElement comp = found.Component;

                            // The price is converted with ToString, so it is formatted using the
                            // current culture.
                            if (_config.UpdateCostPrice)
                                if (RevitUtilities.SetParameterValue(e, "Cost", comp.UnitPrice.ToString()))
                                    revitObjectUpdated = true;

                            if (_config.UpdateDescription)
                                if (RevitUtilities.SetParameterValue(e, "Description", comp.Name.Value))
                                    revitObjectUpdated = true;

                            // StdSpread is dereferenced with .Value here, so a component without a
                            // spread value is skipped when this option is on.
                            if (_config.UpdateStandardDeviation && comp.StdSpread != null)
                                if (RevitUtilities.SetParameterValue(e, _config.StandardDeviationParameter, comp.StdSpread.Value.ToString()))
                                    revitObjectUpdated = true;

                            if (_config.UpdateSigmaFields)
                            {
                                // Each mapping key names a Sigma property or custom field, and its
                                // value names the Revit parameter to write.
                                foreach (KeyValuePair<string, string> kvp in _config.ImportMappings)
                                {
                                    string pName = kvp.Key;
                                    // The key "Text" is read from the component's "Name" property,
                                    // so a mapping of "Text" to "Comments" copies the component
                                    // name into Comments.
                                    if (kvp.Key == "Text") pName = "Name";
                                    string s = comp.GetPropertyValue(pName);

                                    // An empty or null property value is never written. Instead,
                                    // the key is retried as a custom field name.
                                    if (!String.IsNullOrEmpty(s))
                                    {
                                        if (RevitUtilities.SetParameterValue(e, kvp.Value, s))
                                        {
                                            if (!revitObjectUpdated)
                                            {
                                                revitObjectUpdated = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This scans the component's custom fields for one whose
                                        // definition display name equals the mapping key, ignoring
                                        // case. For example, the key "phase" matches a definition
                                        // named "Phase". The first match is written and the scan
                                        // stops, even if the write fails.
                                        foreach (CustomFieldValue customField in comp.CustomFieldValues)
                                        {
                                            CustomFieldDefinition customFieldDefinition = 
                                                _sigmaFile.ProjectData.CustomFieldDefinitions.Find(cf => cf.Id == customField.DefinitionId);
                                            if (customField != null && customFieldDefinition != null &&
                                                String.Compare(kvp.Key, customFieldDefinition.DisplayName, true) == 0)
                                            {
                                                if (RevitUtilities.SetParameterValue(e, kvp.Value, customField.Value))
                                                {
                                                    if (!revitObjectUpdated)
                                                    {
                                                        revitObjectUpdated = true;
                                                    }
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
                // Several successful writes on one element still add only one to the count.
                if (revitObjectUpdated)
                    updated++;

            }
            return updated;
        }


        /// <summary>
        /// Looks up a parameter by name, ignoring case. For a FamilyInstance, the search runs over
        /// its family symbol's parameters; otherwise it runs over the element's type. The first
        /// match's SetParameter result is returned, and false is returned when nothing matches. The
        /// first two arguments besides the element are not read.
        /// </summary>
        private bool SetParameterForElement(Element element, IRevitImportElement revitImportElement, ComponentElement component, string parameterName, object parameterValue)
        {
            List<string> elementParams = new List<string>();
            List<string> instanceParams = new List<string>();
            List<string> typeParams = new List<string>();
            List<string> symbolParams = new List<string>();
            Dictionary<BuiltInParameter, string> builtInParams = new Dictionary<BuiltInParameter, string>();

            FamilyInstance instance = element as FamilyInstance;
            Autodesk.Revit.DB.ElementType type = element.Document.GetElement(element.GetTypeId()) as Autodesk.Revit.DB.ElementType;
            // Exceptions raised while collecting parameter names are caught and discarded, so the
            // name search below still runs.
            try
            {
                foreach (Parameter p in element.Parameters)
                    elementParams.Add(p.Definition.Name);
                foreach (Parameter p in instance.Parameters)
                    instanceParams.Add(p.Definition.Name);
                foreach (Parameter p in type.Parameters)
                    typeParams.Add(p.Definition.Name);
            }
            catch (Exception ex)
            {
                string ss = ex.Message;
            }
            
            if (instance != null)
            {
                FamilySymbol symbol = instance.Symbol;
                if (symbol != null)
                {
                    foreach (Parameter p in type.Parameters)
                        symbolParams.Add(p.Definition.Name);

                    foreach (Parameter p in symbol.Parameters)
                        if (String.Compare(p.Definition.Name, parameterName, true) == 0)
                        {
                            return SetParameter(p, parameterValue);
                        }
                }
            }
            else {
                if (type != null)
                {
                    foreach (Parameter p in type.Parameters)
                        if (String.Compare(p.Definition.Name, parameterName, true) == 0)
                        {
                            return SetParameter(p, parameterValue);
                        }
                }
            }
            return false;
        }


        /// <summary>
        /// Writes a boxed value according to the parameter's storage type. Double and Integer
        /// parameters accept only a value of exactly that boxed type: an int 3 sent to a Double
        /// parameter returns false without writing. String and every other storage type receive the
        /// value's ToString.
        /// </summary>
        private bool SetParameter(Parameter param, object parameterValue)
        {
            switch (param.StorageType)
            {
                case StorageType.Double:
                    if (parameterValue is double)
                        return param.Set((double)parameterValue);
                    break;
                case StorageType.Integer:
                    if (parameterValue is int)
                        return param.Set((int)parameterValue);
                    break;
                case StorageType.String:
                    return param.Set(parameterValue.ToString());
                default:
                    return param.Set(parameterValue.ToString());
            }
            return false;
        }
    }
}
