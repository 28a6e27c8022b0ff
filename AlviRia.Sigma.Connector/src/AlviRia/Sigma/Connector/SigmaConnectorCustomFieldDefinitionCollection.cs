using System.Collections;
using System.Collections.Generic;
using Sigma;

namespace AlviRia.Sigma.Connector
{
    /// <summary>
    /// The custom fields of a library, read from the library project in Sigma.
    /// </summary>
    public class SigmaConnectorCustomFieldDefinitionCollection : IEnumerable<SigmaConnectorCustomFieldDefinition>
    {
        private readonly List<SigmaConnectorCustomFieldDefinition> definitions = new List<SigmaConnectorCustomFieldDefinition>();

        /// <summary>
        /// Opens the library in Sigma, or takes it if it is loaded already, and lists its custom fields.
        /// </summary>
        /// <param name="sigma">The connector to the Sigma Application.</param>
        /// <param name="libraryFileName">The path to the library file.</param>
        public SigmaConnectorCustomFieldDefinitionCollection(SigmaConnector sigma, string libraryFileName)
        {
            ISigmaCustomFieldCollection customFields = sigma.OpenProject(libraryFileName).CustomFields;
            for (int i = 0; i < customFields.Count; i++)
            {
                definitions.Add(new SigmaConnectorCustomFieldDefinition(customFields[i].Id, customFields[i].DisplayName));
            }
        }

        /// <summary>
        /// Returns the first custom field with this display name, or <c>null</c>.
        /// </summary>
        public SigmaConnectorCustomFieldDefinition GetFromDisplayName(string displayName)
        {
            return definitions.Find(definition => definition.DisplayName == displayName);
        }

        public IEnumerator<SigmaConnectorCustomFieldDefinition> GetEnumerator()
        {
            return definitions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
