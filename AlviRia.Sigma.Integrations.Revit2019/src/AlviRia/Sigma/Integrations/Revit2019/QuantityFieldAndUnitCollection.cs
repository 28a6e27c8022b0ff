/*
 * Keeps quantity field names, each with a default export unit and a list of allowed units, in a
 * list that can be searched by field name regardless of case.
 */
using AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration;
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2019
{
    public class QuantityFieldAndUnit
    {
        public string QuantityField { get; set; }
        public ExportUnits DefaultUnit { get; set; }
        public List< ExportUnits> AvailableUnits = new List<ExportUnits>();
    }

    public class QuantityFieldAndUnitCollection : List<QuantityFieldAndUnit>
    {
        /// <summary>
        /// Appends without checking for an existing name, so duplicates can occur; lookups then
        /// find the first one.
        /// </summary>
        public QuantityFieldAndUnit Add(string quantityField, ExportUnits defaultUnit)
        {
            var q = new QuantityFieldAndUnit();
            q.QuantityField = quantityField;
            q.DefaultUnit = defaultUnit;
            this.Add(q);
            return q;
        }
        /// <summary>
        /// Linear scan using an invariant-culture, case-insensitive comparison, so "area" finds
        /// "Area"; returns null when nothing matches.
        /// </summary>
        public QuantityFieldAndUnit this[string quantityField]
        {
            get
            {
                foreach (var item in this)
                {
                    if (string.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                        return item;
                }
                return null;
            }
        }

        /// <summary>
        /// Uses the same case-insensitive comparison as the indexer.
        /// </summary>
        public bool Contains(string quantityField)
        {
            foreach (var item in this)
            {
                if (string.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return true;
            }
            return false;
        }
    }
}
