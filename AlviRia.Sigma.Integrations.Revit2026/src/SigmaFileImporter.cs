/*
 * Reads the Sigma XML file named in the export configuration and writes component values back onto
 * matching elements of the active Revit document. The constructor prepares a repository and a
 * default Sigma file, and Import replaces that file with the loaded one. Import then picks the
 * external data source that matches the active document, walks every non-type element, looks up
 * the component whose external id equals the element id, and writes the fields that the
 * configuration enables. It returns how many elements had at least one parameter write succeed.
 */
using System;
using Autodesk.Revit.DB;

using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026.Data;
using AlviRia.Sigma.Model;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    internal class SigmaFileImporter
    {
        private readonly SigmaFileRepository _repository;
        /// <summary>
        /// Holds a default file until Import loads the real one. If Load returns null, no data
        /// source is searched, and Import throws InvalidDataSourceException.
        /// </summary>
        private SigmaFile _sigmaFile;
        #region properties
        private readonly ExportConfiguration.ExportConfiguration _config;
                      
        #endregion properties

        /// <summary>
        /// Initializes a new instance of the <see cref="SigmaFileImporter"/> class.
        /// </summary>
        /// <param name="config">Configuration to use during the import process.</param>
        public SigmaFileImporter( ExportConfiguration.ExportConfiguration config )
        {
            this._repository = new SigmaFileRepository();
            // Creating a default file here means the field is not null before Import first runs.
            _sigmaFile = _repository.CreateDefaultSigmaFile();
            this._config = config;
        }

        
      
        /// <summary>
        /// Imports the parameters from the specified Sigma file.
        /// </summary>
        /// <param name="commandData">Data of the external command that started the import.</param>
        /// <param name="progressBar">Object used to report progress from the importer.
        /// </param>
        /// <param name="doc">Document used to resolve the elements to import into.</param>
        /// <returns>the number of elements updated.
        /// </returns>/// <exception cref="ArgumentNullException"><i>commandData</i> or <i>progressBar</i> is null.
        /// </exception>
        public int Import( ExternalCommandData commandData,ProgressBarForm progressBar,Document doc )
        {
            // Counts modified elements, not modified parameters, so an element that gets several
            // writes adds only one.
            int elementCount = 0;


            if ( commandData == null )
            {
                throw new ArgumentNullException( nameof( commandData ) );
            }

            if ( progressBar == null )
            {
                throw new ArgumentNullException( nameof( progressBar ) );
            }

            ExportResult result = new ExportResult( );
            

            IDataProvider dataProvider = new XmlFileDataProvider( _config.SigmaFileName );
            ExternalDataSource dataSource = null;

            // The file name is only checked for existence here, before the provider reads it. A
            // missing file raises FileNotFoundException with no file name or message.
            if ( !System.IO.File.Exists( _config.SigmaFileName ) )
            {
                throw new System.IO.FileNotFoundException( );
            }
           

            _sigmaFile = _repository.Load( dataProvider );
            if ( _sigmaFile != null )
            {
                // The data source is matched on the active document's project number first. Its
                // path is tried only when no source has a matching project number.
                dataSource = _repository.FindExternalDataSourceByTypeAndProperty( SigmaFileExporter.RevitExternalDataProviderTypeName,
                    "projectnumber",
                    commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number,
                    _sigmaFile );

                if ( dataSource == null )
                {
                    dataSource = _repository.FindExternalDataSourceByTypeAndProperty( SigmaFileExporter.RevitExternalDataProviderTypeName,
                        "path",
                        commandData.Application.ActiveUIDocument.Document.PathName,
                        _sigmaFile );
                }
            }

            // This point is reached with a null source either when loading failed or when neither
            // the project number nor the path matched a Revit data source in the file.
            if ( dataSource == null )
            {
                throw new InvalidDataSourceException( );
            }


            // Get the collection of elements to examine.
            //
            FilteredElementCollector elementCollector = new FilteredElementCollector( commandData.Application.ActiveUIDocument.Document );
            // Excluding element types leaves only instances, so family and type definitions are
            // never updated.
            elementCollector.WhereElementIsNotElementType( );
            System.Collections.Generic.IEnumerator<Element> elementsFilter = elementCollector.GetEnumerator( );

            // Reset progress bar and initiate import process.
            //
            int count = 0;
            // The first pass only counts elements, so that the progress bar's maximum is known
            // before any work starts. The second pass after Reset does the actual import.
            while ( elementsFilter.MoveNext( ) )
            {
                count++;
            }
            progressBar.Maximum = count;
            // Reset to begin processing
            //

            elementsFilter.Reset( );
            while ( elementsFilter.MoveNext( ) )
            {
                // Progress advances for every enumerated element, including skipped ones, so the
                // bar reaches its maximum at the end.
                progressBar.IncrementValue( );
                bool elementModified = false;
                Element element = elementsFilter.Current;
                // The factory's result only decides whether the element qualifies. The parameters
                // are written on the element itself.
                if ( element != null && ElementFactory.GetImportElement( element, _config, doc ) != null )
                {
                    // The element id as a decimal string is the key used to find the component
                    // through the data source. For example, id 12345 looks up external id "12345".
                    string elementId = element.Id.Value.ToString( );
            
                    ComponentSearchResult searchResult = _repository.FindComponentByExternalId( dataSource, elementId, _sigmaFile );
                    if ( searchResult.Component != null )
                    {
                        ComponentElement component = searchResult.Component;
                       
                        // Each enabled option writes independently. A failed write does not stop
                        // the later ones, and any single success marks the element as modified.
                        if ( this._config.UpdateCostPrice )
                        {
                            if ( RevitUtilities.SetParameterValue( element, "Cost", component.UnitPrice.ToString( ) ) )
                            {
                                elementModified = true;
                            }
                        }

                        if ( this._config.UpdateDescription )
                        {
                            if ( RevitUtilities.SetParameterValue( element, "Description", component.Name.Value ) )
                            {
                                elementModified = true;
                            }
                        }

                        if ( this._config.UpdateStandardDeviation )
                        {
                            // Unlike Cost and Description, the target parameter name for the
                            // standard deviation comes from the configuration.
                            if ( RevitUtilities.SetParameterValue( element, this._config.StandardDeviationParameter, component.StdSpread.Value.ToString( ) ) )
                            {
                                elementModified = true;
                            }
                        }
              
                        if ( this._config.UpdateSigmaFields )
                        {
                            // Each mapping pairs a Sigma field name (the key) with a Revit
                            // parameter name (the value).
                            foreach ( var item in this._config.ImportMappings )
                            {
                                string dynamicCustomFieldName = item.Key;
                                // The mapping key "Text" is read from the component's "Name"
                                // property. Every other key is used as the property name
                                // unchanged.
                                if ( item.Key == "Text" )
                                {
                                    dynamicCustomFieldName = "Name";


                                }
                                string dynamicFieldValue = component.GetPropertyValue( dynamicCustomFieldName );
                                // A mapped value is written only if the component property is
                                // non-empty. Otherwise the code falls back to the custom field
                                // values.
                                if ( !string.IsNullOrEmpty( dynamicFieldValue ) )
                                {
                                    if ( RevitUtilities.SetParameterValue( element, item.Value, dynamicFieldValue ) )
                                    {
                                        if ( !elementModified )
                                        {
                                            elementModified = true;
                                        }
                                    }
                                }
                                else
                                {
                                    foreach ( CustomFieldValue customField in component.CustomFieldValues )
                                    {
                                        var definitions = _sigmaFile.ProjectData.CustomFieldDefinitions;
                                        // A custom field is linked to its definition by id. Its
                                        // display name is then compared with the mapping key.
                                        CustomFieldDefinition definition = definitions.Find( cf => cf.Id == customField.DefinitionId );
                                        // The display name comparison ignores case, so a key "cost
                                        // code" matches a definition named "Cost Code".
                                        if ( ( customField != null && definition != null ) && string.Compare( item.Key, definition.DisplayName, true ) == 0 )
                                        {
                                            // Only the first custom field whose definition matches
                                            // is used. Every branch breaks, whether or not the
                                            // write succeeds, so later duplicates are never tried.
                                            if ( !RevitUtilities.SetParameterValue( element, item.Value, customField.Value ) )
                                            {
                                                break;
                                            }
                                            else if ( !elementModified )
                                            {
                                                elementModified = true;
                                                break;

                                            }
                                            else
                                            {
                                                break;

                                            }
                                        }
                                    }
                                }
                            }
                        }
                       
                    }
                }

                // An element counts once, however many of its parameters were written.
                if ( elementModified )
                {
                    elementCount++;
                }
            }
            

            return elementCount;
        }
    }
}
