using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Autodesk.Revit.DB;

using Line = Autodesk.Revit.DB.Line;
using Plane = Autodesk.Revit.DB.Plane;
using Point = Autodesk.Revit.DB.Point;
using Solid = Autodesk.Revit.DB.Solid;

namespace AlviRia.Sigma.Integrations.Revit2020
{
	public class RevitCategory
	{
		public RevitCategory(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
		public RevitCategoryCollection SubCategories = new RevitCategoryCollection();
	}


	/// <summary>
	/// Add returns its argument so subcategories can be attached right after creating a category.
	/// </summary>
	public class RevitCategoryCollection : System.Collections.Generic.List<RevitCategory>
	{
		public RevitCategory Add(RevitCategory category)
		{
			base.Add(category);
			return category;
		}
	}


	public class RevitMaterialCollection : System.Collections.Generic.List<RevitMaterial>
	{
	}


	public class RevitQuantityField
	{
		private string _formula;

		public RevitQuantityField(string name, DisplayUnitType dut)
		{
			Name = name;
			DisplayUnitType = dut;
			_formula = "";
		}

		/// <summary>
		/// A formula field has no unit type, which is what makes Formula return the stored text.
		/// </summary>
		public RevitQuantityField(string name, string formula)
		{
			Name = name;
			DisplayUnitType = DisplayUnitType.DUT_UNDEFINED;
			_formula = formula;
		}

		/// <summary>
		/// Returns the conversion formula from the display unit type, of if defined
		/// returns the overrided formula.
		/// </summary>
		public string Formula
		{
			// A unit type other than DUT_UNDEFINED wins over any stored formula and produces
			// "[unit]=[Name]".
			get
			{
				// if override has not been set, return the formula suitable for the decimal
				// separator
				if (DisplayUnitType == DisplayUnitType.DUT_UNDEFINED)
				{
					return _formula;
				}
				else
				{
					return string.Format("[{0}]=[{1}]", RevitUtilities.GetFriendlyDisplayUnitTypeName(DisplayUnitType), Name);
				}
			}
			set
			{
				// Setting a formula clears the unit type, otherwise the getter would keep building
				// the unit formula.
				DisplayUnitType = DisplayUnitType.DUT_UNDEFINED;
				_formula = value;
			}
		}


        /// <summary>
        /// The name of the field in the external database
        /// </summary>
		public string Name { get; set; }

		public DisplayUnitType DisplayUnitType { get; set; }


	}


	public class RevitQuantityFieldCollection : KeyedCollection<string, RevitQuantityField>
	{
		/// <summary>
		/// Keys are lower-cased names, so lookups here are case-insensitive and every lookup must
		/// lower-case too.
		/// </summary>
		protected override string GetKeyForItem(RevitQuantityField item)
		{
			return item.Name.ToLower();
		}

		/// <summary>
		/// Adding an existing name returns the stored field unchanged, ignoring the new unit and
		/// formula, so the first definition wins and duplicates never throw.
		/// </summary>
		private RevitQuantityField Add(string name, DisplayUnitType dut, string formula)
		{
			RevitQuantityField field;
			if (!IsValid(name))
			{
				if (string.IsNullOrEmpty(formula))
				{
					field = new RevitQuantityField(name, dut);
				}
				else
				{
					field = new RevitQuantityField(name, formula);
				}
				Add(field);
			}
			else
			{
				field = this[name.ToLower()];
			}
			return field;
		}

		public RevitQuantityField Add(string name, DisplayUnitType dut)
		{
			return Add(name, dut, "");
		}

		public RevitQuantityField Add(string name, string formula)
		{
			return Add(name, DisplayUnitType.DUT_UNDEFINED, formula);
		}

		/// <summary>
		/// Add fields to the collection, default conversion is inferred from the parameter,
		/// using the GetDisplayUnitTypeForParameter() function
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		public RevitQuantityField Add(Parameter param)
        {
			return Add(param.Definition.Name, RevitUtilities.GetDisplayUnitTypeForParameter(param), "");
		}

		public bool IsValid(string name)
		{
			return Contains(name.ToLower());
		}

		/// <summary>
		/// Unknown names count as DUT_GENERAL, which DefaultDisplayUnitTypeName reports as pieces.
		/// </summary>
		public DisplayUnitType DefaultDisplayUnitType(string name)
		{
			if (!IsValid(name))
			{
				return DisplayUnitType.DUT_GENERAL;
			}
			else
			return this[name.ToLower()].DisplayUnitType;
		}

        /// <summary>
        /// Determines which unit to use for estimation, based on the field's display unit type.
        /// DUT_UNDEFINED means the formula field is used, DUT_GENERAL means pieces; otherwise
        /// the friendly name of the display unit type is returned.
        /// </summary>
        public string DefaultDisplayUnitTypeName(string name)
        {
            var t = DefaultDisplayUnitType(name);
            switch (t)
            {
                case DisplayUnitType.DUT_UNDEFINED:
                    return Sigma.Integrations.Revit2020.ExportConfiguration.ExportUnits.Formula.ToString();
                case DisplayUnitType.DUT_GENERAL:
                    return Sigma.Integrations.Revit2020.ExportConfiguration.ExportUnits.Pcs.ToString();
            }

            return RevitUtilities.GetFriendlyDisplayUnitTypeName(t);

        }

	}

}
