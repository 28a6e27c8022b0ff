/*
 * Records components deleted by an export, keyed by a string the caller chooses; each entry keeps
 * its data source id, external id and component name.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2018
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
            /// The display text is only the component name, for example when entries are shown in a
            /// list.
            /// </summary>
            public override string ToString()
            {
                return ComponentName;
            }
        }
    }
}
