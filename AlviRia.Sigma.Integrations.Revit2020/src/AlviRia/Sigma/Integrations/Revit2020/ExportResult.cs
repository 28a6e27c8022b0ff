/*
 * Holds a map from string keys to deleted-component records, each carrying a data source id, an
 * external id and a component name.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2020
{
    class ExportResult
    {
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
            /// Returns just the name, so any list or message that formats a record shows the
            /// component name.
            /// </summary>
            public override string ToString()
            {
                return ComponentName;
            }
        }
    }
}
