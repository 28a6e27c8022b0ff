/*
 * Pairs a quantity field name with a default export unit and a list of allowed units, and keeps
 * these pairs in a list that can be searched by field name, comparing names with invariant culture
 * and ignoring case.
 */
using System;
using System.Collections.Generic;
using AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2022
{
    public class QuantityFieldAndUnit
    {
        public string QuantityField { get; set; }
        public ExportUnits DefaultUnit { get; set; }
        public List<ExportUnits> AvailableUnits = new List<ExportUnits>();
    }

    public class QuantityFieldAndUnitCollection : List<QuantityFieldAndUnit>
    {
        /// <summary>
        /// Does not check for an existing entry, so a duplicate name is added again and lookups
        /// return the earlier one; AvailableUnits starts empty.
        /// </summary>
        public QuantityFieldAndUnit Add(string quantityField, ExportUnits defaultUnit)
        {
            var quantityAndUnit = new QuantityFieldAndUnit() { QuantityField = quantityField, DefaultUnit = defaultUnit };
            Add(quantityAndUnit);
            return quantityAndUnit;
        }

        public QuantityFieldAndUnit this[string quantityField]
        {
            get
            {
                foreach (QuantityFieldAndUnit qantityAndUnit in this)
                {
                    if (String.Compare(quantityField, qantityAndUnit.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                        return qantityAndUnit;
                }
                // Returns null, rather than throwing, when no name matches.
                return null;
            }
        }

        public bool Contains(string quantityField)
        {
            foreach (QuantityFieldAndUnit qantityAndUnit in this)
            {
                if (String.Compare(quantityField, qantityAndUnit.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return true;
            }
            return false;
        }
    }
}
