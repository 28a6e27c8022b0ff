/*
 * Holds the outcome of an export: a dictionary of deleted components keyed by string, where each
 * entry keeps its data source id, external id and name, all set through the constructor.
 */
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2024 {
    /// <summary>
    /// Результат экспорта
    /// </summary>
    class ExportResult {
        /// <summary>
        /// Starts empty; adding a key that is already present with Add throws, while the indexer
        /// overwrites the entry.
        /// </summary>
        public Dictionary<String, DeletedComponent> ExternalIdListOfDeletedComponents = new Dictionary<string, DeletedComponent>();

        public ExportResult() {

        }

        public class DeletedComponent {
            public String DataSourceId = "";
            public String ExternalId = "";
            public String ComponentName = "";

            public DeletedComponent(String dataSourceId, String externalId, String componentName) {
                DataSourceId = dataSourceId;
                ExternalId = externalId;
                ComponentName = componentName;
            }

            /// <summary>
            /// Returns only the name, so any display that calls ToString shows the component name.
            /// </summary>
            public override string ToString() {
                return ComponentName;
            }
        }
    }
}
