/*
 * Turns each child of a Sigma item into a flat SigmaElement, copying position, text, unit and unit
 * cost, with the link read from the field LinkSigmaField selects. LoadElements uses no instance
 * state, and each result carries the given project and library key.
 */
using System.Collections.Generic;
using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaTypeCoding
{
    public class SigmaElement
    {
        public ISigmaProject Project { get; set; }
        public string LibraryKey { get; set; }
        public string Position { get; set; }
        public string Link { get; set; }
        public string Text { get; set; }
        public string Unit { get; set; }
        public double UnitCost { get; set; }

        public List<SigmaElement> LoadElements(ISigmaProject project, string libraryKey, ISigmaItem aItem, LinkSigmaField linkSigmaField)
        {
            List<SigmaElement> result = new List<SigmaElement>();
            // Only direct children are read; nested items are not visited.
            foreach (ISigmaItem item in aItem.Items)
            {
                string link;
                // Custom fields are looked up by ID in CustomValues; otherwise the item is indexed
                // by the field name.
                if (linkSigmaField.IsCustomField)
                    link = item.CustomValues[linkSigmaField.CustomFieldId].Value;
                else
                    link = item[linkSigmaField.Name];
                result.Add(new SigmaElement
                {
                    Project = project,
                    LibraryKey = libraryKey,
                    Position = item["Position"],
                    Link = link,
                    Text = item["Text"],
                    Unit = item["Unit"],
                    UnitCost = item["UnitCost"]
                });
            }
            return result;
        }
    }
}
