/*
 * Named material with its own property table titled Material; a null name is stored as empty text,
 * so ToString never returns null.
 */
using Ralvavan.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026;

public class RevitMaterial
{
    private string _name;
    private readonly PropertyTable _properties;

    public RevitMaterial(string name)
    {
        Name = name;
        _properties = new PropertyTable("Material");
    }

    public string Name
    {
        get { return _name; }
        set { _name = value ?? ""; }
    }

    public PropertyTable Properties => _properties;

    public override string ToString()
    {
        return Name;
    }
}
