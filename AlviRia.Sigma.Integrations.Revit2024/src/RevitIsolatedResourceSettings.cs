/*
 * Pairs quantity field names with a default export unit and a list of allowed units. The
 * collection adds entries by name and looks them up by name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.ExtensibleStorage;

using AlviRia.Sigma.Model.Entities;
using ExpandableGridViewControl;

namespace AlviRia.Sigma.Integrations.Revit2024
{
    public class QuantityFieldAndUnit
    {
        public string QuantityField { get; set; }
        public ExportConfiguration.ExportUnits DefaultUnit { get; set; }
        /// <summary>
        /// Starts empty; callers fill it after creating the item.
        /// </summary>
        public List<ExportConfiguration.ExportUnits> AvailableUnits = new List<ExportConfiguration.ExportUnits>();
    }

    public class QuantityFieldAndUnitCollection : List<QuantityFieldAndUnit>
    {
        /// <summary>
        /// Returns the new item so the caller can fill its AvailableUnits. Duplicate names are not
        /// checked, so the lookups below find the earliest one.
        /// </summary>
        public QuantityFieldAndUnit Add(string quantityField, ExportConfiguration.ExportUnits defaultUnit)
        {
            var item = new QuantityFieldAndUnit() { QuantityField = quantityField, DefaultUnit = defaultUnit };
            Add(item);
            return item;
        }
        public QuantityFieldAndUnit this[string quantityField]
        {
            get
            {
                foreach (var item in this)
                {
                    // Invariant case-insensitive comparison, so AREA finds an entry named Area.
                    if (String.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                        return item;
                }

                // Returns null rather than throwing when no name matches.
                return null;
            }
        }

        /// <summary>
        /// Uses the same comparison as the indexer, so it is true exactly when the indexer returns
        /// an item.
        /// </summary>
        public bool Contains(string quantityField)
        {
            foreach (var item in this)
            {
                if (String.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return true;
            }

            return false;
        }
    }
}
