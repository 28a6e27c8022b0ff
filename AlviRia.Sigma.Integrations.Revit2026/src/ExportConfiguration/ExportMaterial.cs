/*
 * Holds one material's export settings: name, description and code, whether it is exported, the
 * quantity field and unit to use, and its own set of parameters with allowed units. The text
 * getters never return null, and SetExport returns the same instance so calls can be chained.
 */
namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

public class ExportMaterial
{
    private string _name = "";
    private string _description = "";
    private string _code = "";

    private ExportMaterialQuantityFields _exportQuantityField;
    private ExportUnits _exportUnit;

    private readonly ExportParameterCollection _availableParameters = new ExportParameterCollection();

    /// <summary>
    /// Leaves the texts empty, Export false, and the quantity field and unit at their zero enum
    /// values.
    /// </summary>
    public ExportMaterial(int id)
    {
        Id = id;
    }

    public ExportMaterial(int id, string name, string description, string code)
    {
        Id = id;
        Name = name;
        Description = description;
        Code = code;
    }

    public int Id { get; set; }

    public string Name
    {
        get
        {
            // Null and empty both read back as "", so callers can compare or concatenate without a
            // null check.
            if (!string.IsNullOrEmpty(_name)) return _name;
            return "";
        }
        set => _name = value;
    }

    public string Description
    {
        get
        {
            if (!string.IsNullOrEmpty(_description)) return _description;
            return "";
        }
        set => _description = value;
    }

    public string Code
    {
        get
        {
            if (!string.IsNullOrEmpty(_code)) return _code;
            return "";
        }
        set => _code = value;
    }

    public bool Export { get; set; }

    public ExportMaterialQuantityFields ExportQuantityField
    {
        get => _exportQuantityField;
        set => _exportQuantityField = value;
    }

    public ExportUnits ExportUnit
    {
        get => _exportUnit;
        set => _exportUnit = value;
    }

    public ExportParameterCollection AvailableParameters => _availableParameters;

    public ExportMaterial SetExport(bool value)
    {
        Export = value;
        return this;
    }

    /// <summary>
    /// Set to true by ExportObjectType when the material is found on an element of the type.
    /// </summary>
    public bool IsPresentInModel { get; set; }
}
