/*
 * Keeps quantity fields keyed by lowercased name, so each name is stored once regardless of case.
 * Every public Add overload goes through the private Add, which builds a unit-based field when no
 * formula is given and a formula field otherwise. The unit lookups fall back to General for
 * unknown names.
 */
namespace AlviRia.Sigma.Integrations.Revit2025;

using System;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2025.ExportConfiguration;

public class RevitQuantityFieldCollection : KeyedCollection<string, RevitQuantityField>
{
    protected override string GetKeyForItem(RevitQuantityField item)
    {
        // Every lookup must lowercase the same way, as IsValid and the indexer calls do, so "Area"
        // and "AREA" share one entry.
        return item.Name.ToLower();
    }

    private RevitQuantityField Add(string name, ForgeTypeId dut, string formula)
    {
        RevitQuantityField qField;
        // When the name already exists, the unit and formula passed in are ignored and the first
        // registration is returned.
        if (!this.IsValid(name))
        {
            if (String.IsNullOrEmpty(formula))
            {
                qField = new RevitQuantityField(name, dut);
            }
            else
            {
                qField = new RevitQuantityField(name, formula);
            }
            this.Add(qField);
        }
        else
        {
            qField = this[name.ToLower()];
        }
        return qField;
    }

    public RevitQuantityField Add(string name, ForgeTypeId dut)
    {
        return Add(name, dut, "");
    }

    public RevitQuantityField Add(string name, string formula)
    {
        // Custom marks formula fields, which DefaultDisplayUnitTypeName then reports as Formula.
        return Add(name, UnitTypeId.Custom, formula);
    }

    public RevitQuantityField Add(Parameter param)
    {
        return Add(param.Definition.Name, RevitUtilities.GetDisplayUnitTypeForParameter(param), "");
    }

    public bool IsValid(string name) { return Contains(name.ToLower()); }

    public ForgeTypeId DefaultDisplayUnitType(string name)
    {
        if (!this.IsValid(name))
        {
            return UnitTypeId.General;
        }

        return this[name.ToLower()].DisplayUnitType;
    }

    public string DefaultDisplayUnitTypeName(string name)
    {
        ForgeTypeId dut = DefaultDisplayUnitType(name);
        // Unknown names arrive here as General, so they also get the Pcs label.
        if (dut == UnitTypeId.General)
        {
            return ExportUnits.Pcs.ToString();
        }
        else if (dut == UnitTypeId.Custom)
        {
            return ExportUnits.Formula.ToString();
        }
        else
        {
            return RevitUtilities.GetFriendlyDisplayUnitTypeName(dut);
        }
    }
}
