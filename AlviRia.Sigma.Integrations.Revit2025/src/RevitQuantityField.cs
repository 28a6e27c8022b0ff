/*
 * Describes a quantity field that either reads a Revit parameter in a display unit or uses a
 * custom formula, marked by the Custom unit id. Assigning Formula always switches the field to
 * Custom.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2025;

namespace AlviRia.Sigma.Integrations.Revit2025;

public class RevitQuantityField
{
    private string _formula;

    public RevitQuantityField(string name, ForgeTypeId dut)
    {
        Name = name;
        DisplayUnitType = dut;
        _formula = "";
    }

    public RevitQuantityField(string name, string formula)
    {
        Name = name;
        DisplayUnitType = UnitTypeId.Custom;
        _formula = formula;
    }

    public string Formula
    {
        get
        {
            if (DisplayUnitType == UnitTypeId.Custom)
            {
                return _formula;
            }
            else
            {
                // For unit-bound fields the formula is built on each read, e.g. Name Area gives
                // [friendly unit name]=[Area].
                return $"[{RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitUtils.GetTypeCatalogStringForUnit(DisplayUnitType))}]=[{Name}]";
            }
        }
        set
        {
            DisplayUnitType = UnitTypeId.Custom;
            _formula = value;
        }
    }

    public string Name { get; set; }
    public ForgeTypeId DisplayUnitType { get; set; }
}
