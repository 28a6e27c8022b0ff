/*
 * Describes which field of a Sigma item supplies an element's link: either a custom field chosen
 * by its id, or a standard field looked up by name.
 */
using Sigma;
using System.Dynamic;
using AlviRia.Sigma.Utilities;

namespace AlviRia.Sigma.Integrations.Revit2018.SigmaTypeCoding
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
        {
        }

        public bool IsCustomField
        {
            // A null or empty id means the link is read from the field called Name; the
            // one-argument constructor always gives this case.
            get { return !string.IsNullOrEmpty(CustomFieldId); }
        }
    }
}
