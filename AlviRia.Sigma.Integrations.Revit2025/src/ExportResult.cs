using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using AlviRia.Sigma.Utilities.Model;
using System.Collections.Generic;
using System.Diagnostics.Metrics;

namespace AlviRia.Sigma.Integrations.Revit2025
{
    /// <summary>
    /// The entries of the internal project status on whether the model content represented by this instance has already been exported to
    /// Sigma data pool system.
    /// </summary>
    internal class ExportResult
    {
        /// <summary>
        /// ElementId of Revit Element is the key.
        /// </summary>
        public Dictionary<string, DeletedComponent> ExternalIdListOfDeletedComponents = new Dictionary<string, DeletedComponent>();

        /// <summary>
        /// One model component deleted since the last export, stored under its element's id.
        /// </summary>
        public class DeletedComponent
        {
            /// <summary>
            /// All three fields default to empty strings, but the constructor overwrites each with
            /// its argument, so a null argument leaves the field null.
            /// </summary>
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
            /// Only the component name is shown when this entry is displayed as text.
            /// </summary>
            public override string ToString()
            {
                return ComponentName;
            }
        }
    }
}
