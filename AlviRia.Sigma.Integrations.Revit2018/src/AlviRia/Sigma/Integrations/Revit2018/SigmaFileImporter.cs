/*
 * Loads the sigma file named in the export configuration and finds the external data source for
 * the active Revit document, matching by project number first and by document path second. It then
 * walks the document's non-type elements and looks up the linked component of each importable
 * element by its element id. Cost, description, standard deviation and mapped or custom field
 * values are written from that component into Revit parameters. Import returns how many elements
 * had at least one parameter set. The private helpers look up a parameter by case-insensitive name
 * on a family symbol or element type, and set it according to its storage type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Model;

namespace AlviRia.Sigma.Integrations.Revit2018
{
    /// <summary>
    /// Class responsible for importing values from a sigma file into the Revit model.
    /// </summary>
    internal class SigmaFileImporter
    {
        /// <summary>
        /// Used to load the sigma file and to search it for data sources and components.
        /// </summary>
        private SigmaFileRepository _repository;
        /// <summary>
        /// Starts as the repository's default file; Import replaces it with the loaded file before
        /// any lookup.
        /// </summary>
        private SigmaFile _sigmaFile;
        /// <summary>
        /// Supplies the file name, the update switches, the standard deviation parameter name and
        /// the import mappings.
        /// </summary>
        private ExportConfiguration.ExportConfiguration _config;


        /// <summary>
        /// Creates new instance
        /// </summary>
        /// <param name="config"></param>
        public SigmaFileImporter(ExportConfiguration.ExportConfiguration config)
        {
            _repository = new SigmaFileRepository();
            _sigmaFile = _repository.CreateDefaultSigmaFile();
            _config = config;
        }

        /// <summary>
        /// Throws on a null argument, a missing file or no matching data source; otherwise counts
        /// each element once, however many of its parameters were set.
        /// </summary>
        public int Import(Autodesk.Revit.UI.ExternalCommandData commandData, ProgressBarForm progressBar)
        {
            int count = 0;
            

            if (commandData == null)
                throw new ArgumentNullException(nameof(commandData));

            if (progressBar == null)
                throw new ArgumentNullException(nameof(progressBar));

            ExportResult exportResult = new ExportResult();
            IDataProvider cdp = new XmlFileDataProvider(_config.SigmaFileName);
            ExternalDataSource datasource = null;

            if (!System.IO.File.Exists(_config.SigmaFileName))
                throw new System.IO.FileNotFoundException();

            // If Load returns null, no data source search runs and the check below throws
            // InvalidDataSourceException.
            _sigmaFile = _repository.Load(cdp);

            if (_sigmaFile != null)
            {
                // A source whose project number equals the document's is preferred; only when none
                // matches is the document path tried.
                datasource = _repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "projectnumber", commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number, _sigmaFile);
                if (datasource == null)
                {
                    datasource = _repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "path", commandData.Application.ActiveUIDocument.Document.PathName, _sigmaFile);
                }

            }


            if (datasource == null)
                throw new InvalidDataSourceException();

            FilteredElementCollector filter = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);

            filter.WhereElementIsNotElementType();

            // The first pass only counts elements, so the progress bar maximum is known before any
            // work starts; Reset rewinds the enumerator for the second pass.
            IEnumerator<Element> etor = filter.GetEnumerator();
            int maximum = 0;
            while (etor.MoveNext())
                maximum++;

            progressBar.Maximum = maximum;
            etor.Reset();

    

            while (etor.MoveNext())
            {
                // The bar advances for every element, including those skipped below, so it reaches
                // the maximum counted above.
                progressBar.IncrementValue();

                // Set true when any write succeeds, so an element with three updated parameters
                // still adds only one to the count.
                bool changed = false;
                Element element = etor.Current;
                if (element !=null)
                {
                    var familyInstance = element as FamilySymbol;
                    // A null result means the element is not imported under this configuration,
                    // and it is skipped.
                    var revitImportElement = ElementFactory.GetImportElement(element, _config);
                    if (revitImportElement != null)
                    {
                        // The external id is the element id's integer written as a decimal string,
                        // for example 312456 becomes "312456".
                        var id = element.Id.IntegerValue.ToString();

                        ComponentSearchResult searchResult = _repository.FindComponentByExternalId(datasource, id, _sigmaFile);

                        if (searchResult.Component != null)
                        {
                            var component = searchResult.Component;


                            if (_config.UpdateCostPrice)
                            {
                                if(RevitUtilities.SetParameterValue(element, "Cost", component.UnitPrice.ToString()))
                                    changed = true;
                            }

                            if (_config.UpdateDescription)
                            {
                                if(RevitUtilities.SetParameterValue(element, "Description", component.Name.Value))
                                    changed = true;
                            }

                            if (_config.UpdateStandardDeviation)
                            {
                                // Unlike cost and description, the target parameter name comes
                                // from configuration.
                                if(RevitUtilities.SetParameterValue(element, _config.StandardDeviationParameter, component.StdSpread.Value.ToString()))
                                    changed = true;
                            }

                            if (_config.UpdateSigmaFields)
                            {
                                // Each mapping key names a sigma property and each value a Revit
                                // parameter; for example Text→Comments reads the component's Name
                                // and writes it into Comments.
                                foreach (var propertyMapping in _config.ImportMappings)
                                {
                                    var value = propertyMapping.Key;
                                    if (propertyMapping.Key == "Text")
                                        value = "Name";

                                    var result = component.GetPropertyValue(value);
                                    // A null or empty property value falls back to the component's
                                    // custom fields, matched on the definition's display name.
                                    if (!string.IsNullOrEmpty(result))
                                    {
                                        if (RevitUtilities.SetParameterValue(element, propertyMapping.Value, result))
                                        {
                                            if (!changed) changed = true;
                                        }
                                    }
                                    else
                                    { 
                                    foreach (var customField in component.CustomFieldValues)
                                        {
                                            // Find yields null when no definition has this id, and
                                            // the field is then passed over.
                                            var field = _sigmaFile.ProjectData.CustomFieldDefinitions.Find(cf => cf.Id == customField.DefinitionId);

                                            if (customField != null && field != null && (String.Compare(propertyMapping.Key, field.DisplayName, true) == 0))
                                            {
                                                if(RevitUtilities.SetParameterValue(element, propertyMapping.Value, customField.Value))
                                                {
                                                    if (!changed) changed = true;
                                                }
                                                // Stops at the first custom field whose display name
                                                // matches, even when setting the parameter failed.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (changed) count++;
            }
            return count;
        }

        /// <summary>
        /// Sets the parameter value for the given element. It will use revitImportElement for the family symbol or type and component for the intem name
        /// </summary>
        /// <param name="element"></param>
        /// <param name="revitImportElement"></param>
        /// <param name="component"></param>
        /// <param name="parameterName"></param>
        /// <param name="parameterValue"></param>
        /// <returns></returns>
        private bool SetParameterForElement(Element element, ImportElement.IRevitImportElement revitImportElement, ComponentElement component, string parameterName, object parameterValue)
        {
            var elementParamNames = new List<string>();
            var instanceParamNames = new List<string>();
            var typeParamNames = new List<string>();
            var symbolParamNames = new List<string>();
            var paramDict = new Dictionary<BuiltInParameter, string>();

            // The as-cast yields null for elements that are not family instances; type is null
            // when the element has no element type.
            FamilyInstance instance = element as FamilyInstance;
            ElementType type = element.Document.GetElement(element.GetTypeId()) as ElementType;

            // What parameters are available in each case?
            try
            {
                // When instance or type is null, the loop over it throws; the catch swallows this
                // so the lookup below still runs.
                foreach (Parameter p in element.Parameters)
                    elementParamNames.Add(p.Definition.Name);
                foreach (Parameter p in instance.Parameters)
                    instanceParamNames.Add(p.Definition.Name);
                foreach (Parameter p in type.Parameters)
                    typeParamNames.Add(p.Definition.Name);
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                // This can happen if the element is not a family instance or has no type.
            }

            // System parameters
            if (instance != null)
            {
                // It's a FamilyInstance, we need the symbol
                FamilySymbol symbol = instance.Symbol;
                // For a family instance, the parameter is searched on its family symbol rather
                // than on the instance.
                if (symbol != null)
                {
                    foreach (Parameter p in type.Parameters)
                        symbolParamNames.Add(p.Definition.Name);

                    foreach (Parameter p in symbol.Parameters)
                    {
                        // Names are compared ignoring case, and the first match decides the
                        // result.
                        if (string.Compare(p.Definition.Name, parameterName, true) == 0)
                        {
                            return SetParameter(p, parameterValue);
                        }
                    }
                }
            }
            else if (type != null)
            {
                // It's an element type, we can investigate the Type directly
                foreach (Parameter p in type.Parameters)
                {
                    // Elements that are not family instances are matched against their element
                    // type's parameters.
                    if (string.Compare(p.Definition.Name, parameterName, true) == 0)
                    {
                        return SetParameter(p, parameterValue);
                    }
                }
            }
            // Reached when no parameter name matches, or when the element is neither a family
            // instance nor has a type.
            return false;
        }


        private bool SetParameter(Parameter param, object parameterValue)
        {
            // The setter is chosen by the parameter's storage type, not by the value's type.
            switch (param.StorageType)
            {
                case StorageType.Double:
                    // Only a boxed double is accepted; an int 5 for a Double parameter is not
                    // converted and ends in false.
                    if (parameterValue is double)
                        return param.Set((double)parameterValue);
                    break;
                case StorageType.Integer:
                    // Likewise only a boxed int is accepted for Integer storage.
                    if (parameterValue is int)
                        return param.Set((int)parameterValue);
                    break;
                case StorageType.ElementId:
                    // ElementId, String, None and any other storage types are all given the
                    // value's ToString text.
                    return param.Set(parameterValue.ToString());
                case StorageType.String:
                    return param.Set(parameterValue.ToString());
                case StorageType.None:
                default:
                    return param.Set(parameterValue.ToString());
            }
            // Only reached through the breaks above, when a Double or Integer parameter gets a
            // value of another type.
            return false;
        }

    }
}
