/*
 * Links a quantity field name with a default export unit and a list of allowed units, and the
 * collection adds lookup by field name. Lookup walks the list in order with an invariant-culture,
 * case-insensitive comparison, so Area and AREA match.
 */
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2023
{
    public class QuantityFieldAndUnit
    {
        public string QuantityField { get; set; }
        public ExportUnits DefaultUnit { get; set; }
        /// <summary>
        /// Starts empty and Add does not set it, so allowed units must be added to the returned
        /// record.
        /// </summary>
        public List<ExportUnits> AvailableUnits = new List<ExportUnits>();
    }

    public class QuantityFieldAndUnitCollection : List<QuantityFieldAndUnit>
    {
        /// <summary>
        /// No duplicate check is made, and a second record with the same name is hidden from the
        /// indexer by the first.
        /// </summary>
        public QuantityFieldAndUnit Add(String quantityField, ExportUnits defaultUnit)
        {
            QuantityFieldAndUnit record = new QuantityFieldAndUnit() { QuantityField = quantityField, DefaultUnit = defaultUnit };
            this.Add(record);
            return record;
        }

        public QuantityFieldAndUnit this[String quantityField]
        {
            get
            {
                foreach (QuantityFieldAndUnit item in this)
                {
                    if (String.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                        return item;
                }
                // Returns null rather than throwing when no name matches.
                return null;
            }
        }

        public bool Contains(String quantityField)
        {
            foreach (QuantityFieldAndUnit item in this)
            {
                if (String.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return true;
            }
            return false;
        }
    }
}
