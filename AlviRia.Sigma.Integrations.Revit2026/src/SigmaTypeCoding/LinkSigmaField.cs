/*
 * Describes which field of a Sigma item supplies an element's link: a custom field addressed by
 * its id, or a built-in field addressed by its name.
 */
namespace AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding
{
    public class LinkSigmaField
    {
        public string CustomFieldId { get; set; }

        public string Name { get; set; }

        public LinkSigmaField(string customFieldId, string name)
        {
            CustomFieldId = customFieldId;
            Name = name;
        }

        /// <summary>
        /// The id is set to empty, so IsCustomField is false and the link is read by name.
        /// </summary>
        public LinkSigmaField(string name) : this(string.Empty, name)
        {
        }

        public bool IsCustomField => !string.IsNullOrEmpty(CustomFieldId);
    }
}
