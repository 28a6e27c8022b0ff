/*
 * Turns the entries of a Sigma item's Items into element records, copying position, text, unit and
 * unit cost, and taking the link from the field a LinkSigmaField selects.
 */
using System.Collections.Generic;
using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding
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


        /// <summary>
        /// Reads no state of this instance; each new element carries the project and library key
        /// passed in, and there is one element per entry of aItem.Items, in the same order.
        /// </summary>
        public List<SigmaElement> LoadElements(ISigmaProject project, string libraryKey, ISigmaItem aItem, LinkSigmaField linkSigmaField)
        {
            var elements = new List<SigmaElement>();
            foreach (ISigmaItem itemX in aItem.Items)
            {
                string link;
                // Custom fields are looked up in CustomValues by id; otherwise the item is indexed
                // by the field name.
                if (linkSigmaField.IsCustomField)
                    link = itemX.CustomValues[linkSigmaField.CustomFieldId].Value;
                else
                    link = itemX[linkSigmaField.Name];
                elements.Add(new SigmaElement
                {
                    Project = project,
                    LibraryKey = libraryKey,
                    Position = itemX["Position"],
                    Link = link,
                    Text = itemX["Text"],
                    Unit = itemX["Unit"],
                    UnitCost = itemX["UnitCost"]
                });
            }
            return elements;
        }
    }
}
