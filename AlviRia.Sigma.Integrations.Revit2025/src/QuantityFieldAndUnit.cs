/*
 * Keeps quantity fields, each with a default export unit and allowed units, in a list that can be
 * searched by field name ignoring case.
 */
using System;

using System.Collections.Generic;




namespace AlviRia.Sigma.Integrations.Revit2025

	{
	public class QuantityFieldAndUnit

		{
		public string QuantityField { get; set; }

		public ExportConfiguration.ExportUnits DefaultUnit { get; set; }

		public List<ExportConfiguration.ExportUnits> AvailableUnits = new();
		}


	public class QuantityFieldAndUnitCollection : List<QuantityFieldAndUnit>

		{

		/// <summary>
		/// Returns the appended item so the caller can fill AvailableUnits; a duplicate name is
		/// appended too, and lookups then find the earlier one.
		/// </summary>
		public QuantityFieldAndUnit Add(string quantityField, ExportConfiguration.ExportUnits defaultUnit)
			{
			var newItem = new QuantityFieldAndUnit()
				{
				QuantityField = quantityField,

				DefaultUnit = defaultUnit
				};

			Add(newItem);

			return newItem;
			}


		public QuantityFieldAndUnit this[string quantityField]
			{
			get
				{
				// The first match wins, ignoring case, so "Area" finds "AREA"; null is returned if
				// none match.
				foreach (QuantityFieldAndUnit item in this)

					if (string.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)

						return item;

				return null;
				}
			}


		/// <summary>
		/// Uses the same case-insensitive match as the indexer.
		/// </summary>
		public bool Contains(string quantityField)
			{
			foreach (QuantityFieldAndUnit item in this)

				if (string.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)

					return true;

			return false;
			}
		}
	}
