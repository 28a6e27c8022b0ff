/*
 * Collects the components recorded as deleted during an export in a string-keyed dictionary. Each
 * entry holds the component's data-source id, external id and name.
 */
using System;
using System.Collections.Generic;


namespace AlviRia.Sigma.Integrations.Revit2026
{
    class ExportResult
    {
        // Liste mit den gelöschten Bauteilen
        public Dictionary<String, DeletedComponent> ExternalIdListOfDeletedComponents = new Dictionary<string, DeletedComponent>();

        public ExportResult()
        {
            
        }

        public class DeletedComponent
        {
            public string DataSourceId = "";
            public string ExternalId = "";
            public string ComponentName = "";


            public DeletedComponent(string dataSourceId, string externalId, string componentName )
            {
                this.DataSourceId = dataSourceId;
                this.ExternalId = externalId;
                this.ComponentName = componentName;
            }
            /// <summary>
            /// Returns only the component name, so anything that displays the object through
            /// ToString shows just that name.
            /// </summary>
            public override string ToString()
            {
                return ComponentName ;
            }
        }
    }
}
