/*
 * Holds a string-keyed collection of deleted components, each recorded as a data source id, an
 * external id and a component name, with the name doubling as its display text.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    class ExportResult
    {
        /// <summary>
        /// Keys are unique, so each key holds one entry; Add throws on a repeated key, while the
        /// indexer replaces the earlier entry.
        /// </summary>
        public Dictionary<string, DeletedComponent> ExternalIdListOfDeletedComponents = new Dictionary<string, DeletedComponent>();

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
            /// Formatting or listing an entry shows only the component name, not its ids.
            /// </summary>
            public override string ToString()
            {
                return ComponentName;
            }
        }
    }
}
