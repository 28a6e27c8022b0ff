using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.Properties;

namespace AlviRia.Sigma.Integrations.Revit2026;

/// <summary>
/// Represenatation of a Revit parameter defined for a category
/// </summary>
public class RevitQuantityField
{
    private string _formula;

    /// <summary>
    /// Initializes a new instance of the <see cref="RevitQuantityField"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="dut">The display unit type.</param>
    public RevitQuantityField(string name, ForgeTypeId dut) {
        Name = name;
        DisplayUnitType = dut;
        _formula = "";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RevitQuantityField"/> class, using a formula.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="formula">The formula.</param>
    public RevitQuantityField(string name, string formula) {
        Name = name;
        // Custom as the unit marks a formula field; the Formula getter depends on this.
        DisplayUnitType = UnitTypeId.Custom;
        _formula = formula;
    }

    /// <summary>
    /// Gets or sets the formula.
    /// </summary>
    /// <value>The formula.</value>
    public string Formula {
        get {
            // For non-custom units the formula is generated as "[unit]=[Name]", and any stored
            // _formula is ignored.
            if (DisplayUnitType == UnitTypeId.Custom)
            {
                return _formula;
            }

            return $"[{RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitUtils.GetTypeCatalogStringForUnit(DisplayUnitType))}]=[{Name}]";

        }
        set {
            // Assigning a formula always switches the field to Custom.
            DisplayUnitType = UnitTypeId.Custom;
            _formula = value;
        }
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name {get; set;}

    /// <summary>
    /// Gets or sets the display unit type.
    /// </summary>
    /// <value>The display unit type.</value>
    public ForgeTypeId DisplayUnitType {get; set;}
}

/// <summary>
/// Collection of fields available in the model
/// </summary>
public class RevitQuantityFieldCollection : KeyedCollection<string, RevitQuantityField>
{
    protected override string GetKeyForItem(RevitQuantityField item) {
        // Keys are lower-cased, so field names are unique ignoring case; every lookup must
        // lower-case the name too.
        return item.Name.ToLower();
    }
    
    /// <summary>
    /// Adds the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="dut">The DUT.</param>
    /// <param name="formula">The formula.</param>
    /// <returns></returns>
    private RevitQuantityField Add(string name, ForgeTypeId dut, string formula)
    {
        RevitQuantityField retVal;
        // If the name already exists, the existing field is returned and the unit or formula
        // passed in is ignored.
        if (!IsValid(name))
        {
            // An empty formula makes a unit field even when dut is Custom.
            if (string.IsNullOrEmpty(formula))
            {
                retVal = new RevitQuantityField(name, dut);
            }
            else
            {
                retVal = new RevitQuantityField(name, formula);
            }
            Add(retVal);
        }
        else
        {
            retVal = this[name.ToLower()];
        }
        return retVal;
    }

    /// <summary>
    /// Adds the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="dut">The display unit type.</param>
    /// <returns>The full <see cref="RevitQuantityField"/> object.</returns>
    public RevitQuantityField Add(string name, ForgeTypeId dut) {
        return Add(name, dut, "");
    }

    /// <summary>
    /// Adds the specified name, based on a formula.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="formula">The formula.</param>
    /// <returns></returns>
    public RevitQuantityField Add(string name, string formula) {
        return Add(name, UnitTypeId.Custom, formula);
    }

    /// <summary>
    /// Adds the specified parameter.
    /// </summary>
    /// <param name="param">The parameter.</param>
    /// <returns>The full <see cref="RevitQuantityField"/> object.</returns>
    public RevitQuantityField Add(Parameter param)
    {
        return Add(param.Definition.Name, RevitUtilities.GetDisplayUnitTypeForParameter(param));
    }

    /// <summary>
    /// Determines whether the specified name is valid.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>
    ///   <c>true</c> if the specified name is valid; otherwise, <c>false</c>.
    /// </returns>
    public bool IsValid(string name)
    {
        return Contains(name.ToLower());
    }

    /// <summary>
    /// Defaults the display unit type for a given field name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>The <see cref="ForgeTypeId"/>.</returns>
    public ForgeTypeId DefaultDisplayUnitType(string name) {
        if (!IsValid(name))
        {
            // Unknown names fall back to General, which DefaultDisplayUnitTypeName reports as Pcs.
            return UnitTypeId.General;
        }

        return this[name.ToLower()].DisplayUnitType;
    }

    /// <summary>
    /// Default the display unit type string for a given field name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public string DefaultDisplayUnitTypeName(string name)
    {
        var dut = DefaultDisplayUnitType(name);
        if (dut == UnitTypeId.General)
        {
            return ExportConfiguration.ExportUnits.Pcs.ToString();
        }

        if (dut == UnitTypeId.Custom)
        {
            return ExportConfiguration.ExportUnits.Formula.ToString();
        }

        return RevitUtilities.GetFriendlyDisplayUnitTypeName(dut);
    }

}
