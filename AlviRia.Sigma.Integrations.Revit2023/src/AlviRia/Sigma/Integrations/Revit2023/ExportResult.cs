/*
 * Records what an export removed, as a dictionary of DeletedComponent entries, each holding a data
 * source id, an external id and a component name; nothing here ties the dictionary key to an
 * entry's ExternalId.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2023
{
    internal class ExportResult
    {
        /// <summary>
        /// Starts empty; Add with an existing key throws, while the indexer replaces the earlier
        /// entry.
        /// </summary>
        public Dictionary<string, DeletedComponent> ExternalIdListOfDeletedComponents =
            new Dictionary<string, DeletedComponent>();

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
            /// String conversion of an entry yields only ComponentName, hiding both ids.
            /// </summary>
            public override string ToString()
            {
                return ComponentName;
            }
        }
    }
}
