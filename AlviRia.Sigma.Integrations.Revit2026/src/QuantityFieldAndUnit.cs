/*
 * Pairs a quantity field name with a default export unit and a list of allowed units, and keeps
 * these pairs in a list that can be searched by field name. Add creates and appends an entry,
 * while the string indexer and Contains scan entries in order and match names without regard to
 * case.
 */
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    public class QuantityFieldAndUnit
    {
        public string QuantityField { get; set; }
        public ExportConfiguration.ExportUnits DefaultUnit { get; set; }
        /// <summary>
        /// Starts empty, and Add does not fill it.
        /// </summary>
        public List<ExportConfiguration.ExportUnits> AvailableUnits = new List<ExportUnits>();

    }

    public class QuantityFieldAndUnitCollection : List<QuantityFieldAndUnit>
    {
        /// <summary>
        /// Duplicate names are not rejected, so lookups return the earliest match.
        /// </summary>
        public QuantityFieldAndUnit Add(string quantityField, ExportUnits defaultUnit)
        {
            QuantityFieldAndUnit newItem = new QuantityFieldAndUnit();
            newItem.QuantityField = quantityField;
            newItem.DefaultUnit = defaultUnit;

            base.Add(newItem);
            return newItem;
        }

        public QuantityFieldAndUnit this[string quantityField]
        {
            get
            {
                foreach (QuantityFieldAndUnit q in this)
                {
                    if(string.Compare(quantityField, q.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0) return q;
                }

                // Returns null instead of throwing when nothing matches.
                return null;
            }
        }

        public bool Contains(string quantityField)
        {
            foreach (QuantityFieldAndUnit q in this)
            {
                if (string.Compare(quantityField, q.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0) return true;
            }

            return false;
        }
    }
}
