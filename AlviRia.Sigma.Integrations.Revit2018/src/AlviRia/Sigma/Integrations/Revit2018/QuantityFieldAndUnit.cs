/*
 * Describes a quantity field by name, with a default unit and the units allowed for it. The
 * collection finds fields by name using a case-insensitive linear scan. Add does not check for
 * duplicates, so after a repeated name the indexer returns the first match and Contains still
 * reports true.
 */
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2018
{
    public class QuantityFieldAndUnit
    {
        public string QuantityField { get; set; }
        public ExportConfiguration.ExportUnits DefaultUnit { get; set; }
        public List<ExportConfiguration.ExportUnits> AvailableUnits = new List<ExportConfiguration.ExportUnits>();
    }

    public class QuantityFieldAndUnitCollection : List<QuantityFieldAndUnit>
    {
        public QuantityFieldAndUnit Add(string quantityField, ExportConfiguration.ExportUnits defaultUnit)
        {
            QuantityFieldAndUnit item = new QuantityFieldAndUnit();
            item.QuantityField = quantityField;
            item.DefaultUnit = defaultUnit;
            base.Add(item);
            return item;
        }
        /// <summary>
        /// Returns null instead of throwing when no field matches. For example, looking up "AREA"
        /// finds an item added as "Area".
        /// </summary>
        public QuantityFieldAndUnit this[string quantityField]
        {
            get
            {
                foreach (QuantityFieldAndUnit item in this)
                {
                    if (string.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0) return item;
                }
                return null;
            }
        }
        /// <summary>
        /// Compares names the same way as the string indexer, so Contains is true exactly when the
        /// indexer returns an item.
        /// </summary>
        public bool Contains(string quantityField)
        {
            foreach (QuantityFieldAndUnit item in this)
            {
                if (string.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0) return true;
            }

            return false;
        }
    }
}
