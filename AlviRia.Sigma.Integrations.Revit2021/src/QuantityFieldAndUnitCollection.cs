/*
 * Keeps a list of quantity fields, each with a default export unit and a list of allowed units,
 * and lets callers add and look up entries by field name without regard to case.
 */
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2021
{
	public class QuantityFieldAndUnit
	{
		public String QuantityField { get; set; }

		public ExportConfiguration.ExportUnits DefaultUnit { get; set; }

		public List<ExportConfiguration.ExportUnits> AvailableUnits = new List<ExportConfiguration.ExportUnits>();
	}

	public class QuantityFieldAndUnitCollection : List<QuantityFieldAndUnit>
	{
		// Summary:
		//     Adds an object to the end of the List<T>.

		public QuantityFieldAndUnit Add(String quantityField, ExportConfiguration.ExportUnits defaultUnit)
		{
			// Returns the new entry so callers can fill its AvailableUnits. Names are not checked
			// for duplicates, so two entries may share a field name.
			QuantityFieldAndUnit qfu = new QuantityFieldAndUnit() { QuantityField = quantityField, DefaultUnit = defaultUnit  };
			this.Add(qfu);
			return qfu;
		}
		/// <summary>
		/// Linear search with an invariant-culture, case-insensitive comparison, so "Area" finds
		/// "AREA". Returns the first match in insertion order, or null when nothing matches.
		/// </summary>
		public QuantityFieldAndUnit this[String quantityField]
		{
			get
			{
				foreach (var qfu in this)
				{
					if (String.Compare(quantityField, qfu.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
						return qfu; 
				}
				return null;
			}
		}

		/// <summary>
		/// Uses the same comparison as the indexer, so Contains(x) is true exactly when this[x]
		/// returns an entry.
		/// </summary>
		public Boolean Contains(String quantityField)
		{
			foreach (var qfu in this)
			{
				if (String.Compare(quantityField, qfu.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
					return true;
			}
			return false;
		}
	}
}
