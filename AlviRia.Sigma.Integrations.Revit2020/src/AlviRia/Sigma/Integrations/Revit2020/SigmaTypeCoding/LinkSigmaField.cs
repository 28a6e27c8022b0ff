/*
 * Names which item field supplies an element's link: a custom field by its ID, or a plain field by
 * its name.
 */
namespace AlviRia.Sigma.Integrations.Revit2020.SigmaTypeCoding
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

        public LinkSigmaField(string name)
            : this(string.Empty, name)
        { }

        /// <summary>
        /// A null or empty ID means the link is read by Name instead.
        /// </summary>
        public bool IsCustomField => !string.IsNullOrEmpty(CustomFieldId);
    }
}
