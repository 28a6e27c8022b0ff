/*
 * Small data holders for the export form: a tree of named categories, and quantity fields that
 * carry either a Revit display unit or a free formula. RevitQuantityFieldCollection keys fields by
 * lower-cased name, so lookups and adds ignore case, and adding an existing name returns the
 * stored field instead of a new one. Unknown names fall back to the general unit, which is shown
 * as Pcs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using Autodesk.Revit.DB;

// ReSharper disable once CheckNamespace
namespace AlviRia.Sigma.Integrations.Revit2023
{
  /// <summary>
  /// A datatype that holds the category list
  /// </summary>
  public class RevitCategory
  {
    public RevitCategory(string name)
    {
      Name = name;
    }
    public string Name { get; set; }
    /// <summary>
    /// Each category may hold its own subcategories, forming a tree of any depth.
    /// </summary>
    public RevitCategoryCollection SubCategories =
      new RevitCategoryCollection();
  }

  /// <summary>
  /// Collection of RevitCategories
  /// </summary>
  public class RevitCategoryCollection : System.Collections.Generic.List<RevitCategory>
  {
    /// <summary>
    /// Hides List.Add so that callers get the added category back, e.g. to fill its SubCategories
    /// straight away.
    /// </summary>
    public RevitCategory Add(RevitCategory category)
    {
      base.Add(category);
      return category;
    }
  }

  /// <summary>
  /// Holds information about a quantity field: name, unit type, etc.
  /// Can be used to display e.g. units for a quantity field, in the ExportForm
  /// </summary>
  public class RevitQuantityField
  {
    public RevitQuantityField(string name, ForgeTypeId dut)
    {
      Name = name;
      DisplayUnitType = dut;
      _formula = "";
    }
    /// <summary>
    /// A formula field always uses the Custom unit.
    /// </summary>
    public RevitQuantityField(string name, string formula)
    {
      Name = name;
      DisplayUnitType = UnitTypeId.Custom;
      _formula = formula;
    }
    public string Name { get; set; }
    public ForgeTypeId DisplayUnitType { get; set; }

    private string _formula;
    public string Formula
    {
      get
      {
        // For unit fields the formula is built on the fly, e.g. a field named Area gives
        // [unit]=[Area], where unit is the friendly name of its display unit; setting Formula
        // turns the field into a Custom one.
        if (DisplayUnitType != UnitTypeId.Custom)
        {
          return string.Format("[{0}]=[{1}]", RevitUtilities.GetFriendlyDisplayUnitTypeName(
            UnitUtils.GetTypeCatalogStringForUnit(DisplayUnitType)
            ), Name);
        }
        return _formula;
      }
      set { DisplayUnitType = UnitTypeId.Custom; _formula = value; }
    }
  }

  /// <summary>
  /// Keyed collection of RevitQuantityFields
  /// </summary>
  public class RevitQuantityFieldCollection : System.Collections.ObjectModel.KeyedCollection<string, RevitQuantityField>
  {
    protected override string GetKeyForItem(RevitQuantityField item)
    {
      return item.Name.ToLower();
    }
    /// <summary>
    /// An existing name, ignoring case, returns the stored field unchanged, so a later Add with
    /// another unit or formula has no effect; a non-empty formula makes a Custom field and ignores
    /// dut.
    /// </summary>
    private RevitQuantityField Add(string name, ForgeTypeId dut, string formula)
    {
      RevitQuantityField result;
      if (!IsValid(name))
      {
        if (string.IsNullOrEmpty(formula))
        {
          result = new RevitQuantityField(name, dut);
        }
        else
        {
          result = new RevitQuantityField(name, formula);
        }
        base.Add(result);
      }
      else
      {
        result = base[name.ToLower()];
      }
      return result;
    }
    public RevitQuantityField Add(string name, ForgeTypeId dut)
    {
      return Add(name, dut, "");
    }
    public RevitQuantityField Add(string name, string formula)
    {
      return Add(name, UnitTypeId.Custom, formula);
    }
    public RevitQuantityField Add(Parameter param)
    {
      return Add(param.Definition.Name, RevitUtilities.GetDisplayUnitTypeForParameter(param), "");
    }

    /// <summary>
    /// True when a field with this name exists, compared in lower case.
    /// </summary>
    public bool IsValid(string name)
    {
      return Contains(name.ToLower());
    }

    public ForgeTypeId DefaultDisplayUnitType(string name)
    {
      return IsValid(name) ? base[name.ToLower()].DisplayUnitType 
        : UnitTypeId.General;
    }

    /// <summary>
    /// General maps to the Pcs name and Custom to the Formula name of ExportUnits, so an unknown
    /// field name shows as Pcs.
    /// </summary>
    public string DefaultDisplayUnitTypeName(string name)
    {
      ForgeTypeId dut = DefaultDisplayUnitType(name);
      if (dut == UnitTypeId.General) return ExportUnits.Pcs.ToString();
      if (dut == UnitTypeId.Custom) return ExportUnits.Formula.ToString();
      return RevitUtilities.GetFriendlyDisplayUnitTypeName(dut);
    }

  }
}
