/*
 * Keeps a set of Revit quantity fields keyed by lower-cased name, so every lookup ignores case.
 * The Add overloads funnel into one private Add, which returns the existing field when the name is
 * already present and otherwise builds a unit-based or formula-based field. Unit queries fall back
 * to UnitTypeId.General for unknown names, and the name query maps General and Custom to
 * export-unit labels.
 */
using System;
using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    public class RevitQuantityFieldCollection : System.Collections.ObjectModel.KeyedCollection<string, RevitQuantityField>
    {
        protected override string GetKeyForItem(RevitQuantityField item)
        {
            return item.Name.ToLower();
        }

        /// <summary>
        /// An existing entry wins: the unit and formula passed for an already known name are
        /// ignored, so the first registration fixes the field.
        /// </summary>
        private RevitQuantityField Add(string name, ForgeTypeId dut, string formula)
        {
            RevitQuantityField qtyField;

            if (!IsValid(name))
            {
                // A null or empty formula selects the unit constructor, so Add(name, "") builds a
                // unit field whose unit is UnitTypeId.Custom rather than a formula field.
                if (string.IsNullOrEmpty(formula))
                {
                    qtyField = new RevitQuantityField(name, dut);
                }
                else
                {
                    qtyField = new RevitQuantityField(name, formula);
                }
                this.Add(qtyField);

            }
            else
            {
                qtyField = this[name.ToLower()];
            }

            return qtyField;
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

        public bool IsValid(string name)
        {
            return this.Contains(name.ToLower());
        }

        public ForgeTypeId DefaultDisplayUnitType(string name)
        {
            // Unknown names report General, which DefaultDisplayUnitTypeName turns into the Pcs
            // label.
            if (!IsValid(name))
                return UnitTypeId.General;
            else
                return this[name.ToLower()].DisplayUnitType;
        }

        public string DefaultDisplayUnitTypeName(string name)
        {
            ForgeTypeId dut = DefaultDisplayUnitType(name);

            if (dut == UnitTypeId.General)
            {
                return ExportConfiguration.ExportUnits.Pcs.ToString();
            }
            else if (dut == UnitTypeId.Custom)
            {
                return ExportConfiguration.ExportUnits.Formula.ToString();
            }
            else
            {
                return RevitUtilities.GetFriendlyDisplayUnitTypeName(dut);
            }
        }
    }
}
