/*
 * Turns each child of a Sigma item into a SigmaElement, copying position, text, unit and unit
 * cost, and taking the link from the field that a LinkSigmaField selects.
 */
using System.Collections.Generic;
using System.Dynamic;
using Sigma;
using AlviRia.Sigma.Extensions;
using AlviRia.Sigma.Utilities;

namespace AlviRia.Sigma.Integrations.Revit2018.SigmaTypeCoding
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
        /// Reads none of this instance's own properties; every element it builds gets the given
        /// project and libraryKey.
        /// </summary>
        public List<SigmaElement> LoadElements(ISigmaProject project, string libraryKey, ISigmaItem aItem, LinkSigmaField linkSigmaField)
        {
            var result = new List<SigmaElement>();
            foreach (var sItem in aItem.Items)
            {
                string link;
                // Custom fields are read from CustomValues by id; other fields are read from the
                // item by Name.
                if (linkSigmaField.IsCustomField)
                    link = sItem.CustomValues[linkSigmaField.CustomFieldId].Value;
                else
                    link = sItem[linkSigmaField.Name];

                result.Add(new SigmaElement()
                {
                    Project = project,
                    LibraryKey = libraryKey,
                    Position = sItem["Position"],
                    Link = link,
                    Text = sItem["Text"],
                    Unit = sItem["Unit"],
                    UnitCost = sItem["UnitCost"]
                });
            }

            // If the item has no children, the list is empty.
            return result;
        }
    }
}
