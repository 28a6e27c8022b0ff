/*
 * Records the outcome of an export as a map from a string key to DeletedComponent records, each
 * holding a data source id, an external id and a component name.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2021
{
    internal class ExportResult
    {
        public class DeletedComponent
        {
            public string DataSourceId = "";
            public string ExternalId = "";
            public string ComponentName = "";
            public DeletedComponent(string dataSourceId, string externalId, string componentName)
            {
                DataSourceId = dataSourceId;
                ExternalId = externalId;
                ComponentName = componentName;
            }
            /// <summary>
            /// A component prints as its name alone, so lists of these records show only names.
            /// </summary>
            public override string ToString()
            {
                return ComponentName;
            }
        }

         
        /// <summary>
        /// Add throws on a repeated key, so each key holds one record.
        /// </summary>
        public Dictionary<string, DeletedComponent> ExternalIdListOfDeletedComponents = new Dictionary<string, DeletedComponent>();


    
    }



}
