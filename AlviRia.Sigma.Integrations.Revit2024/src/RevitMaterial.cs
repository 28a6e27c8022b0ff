using System.Collections.Generic;
using Ralvavan.Windows.Forms;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2024;

/// <summary>
/// Class for holding cached Revit material information
/// </summary>
public class RevitMaterial
{
    private readonly PropertyTable _properties;

    /// <summary>
    /// Initializes a new instance of the <see cref="RevitMaterial"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    public RevitMaterial(string name)
    {
        Name = name;
        _properties = new PropertyTable("Material");
    }

    private string _name;
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
        get => _name;
        // Null is stored as an empty string, so Name and ToString never return null.
        set => _name = value ?? "";
    }

    /// <summary>
    /// Gets the properties.
    /// </summary>
    /// <value>The properties.</value>
    public PropertyTable Properties => _properties;

    public override string ToString()
    {
        return Name;
    }
}

public class RevitMaterialCollection : List<RevitMaterial>
{
}
