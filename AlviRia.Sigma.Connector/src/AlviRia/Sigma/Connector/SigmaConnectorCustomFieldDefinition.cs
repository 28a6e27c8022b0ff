using Sigma;

namespace AlviRia.Sigma.Connector
{
    /// <summary>
    /// An object reference for custom fields or restrictions.
    /// </summary>
    public class SigmaConnectorCustomFieldDefinition
    {
        /// <summary>
        /// Both values are stored as given; no checks for null or empty are made.
        /// </summary>
        public string Id { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// Constructor, creating an SigmaConnectorCustomField object for an id.
        /// </summary>
        /// <param name="id">The id of the custom field or restriction.</param>
        /// <param name="displayName">The display name of the custom field or restriction.</param>
        public SigmaConnectorCustomFieldDefinition(string id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }
    }
}
