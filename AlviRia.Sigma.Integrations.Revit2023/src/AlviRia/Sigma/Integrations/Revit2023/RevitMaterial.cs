/*
 * A named material that carries its own property table titled "Material"; ToString returns the
 * name, so lists and combo boxes show it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using Ralvavan.Windows.Forms;
using Autodesk.Revit.DB;

// ReSharper disable once CheckNamespace
namespace AlviRia.Sigma.Integrations.Revit2023
{
  public class RevitMaterial
  {
    public RevitMaterial(string name)
    {
      Name = name;
      _properties = new PropertyTable("Material");
    }
    private string _name;
    public string Name
    {
      get { return _name; }
      // A null name is stored as an empty string, so Name and ToString never return null.
      set { _name = value ?? ""; }
    }

    private readonly PropertyTable _properties;
    public PropertyTable Properties { get { return _properties; } }

    public override string ToString()
    {
      return Name;
    }
  }

  /// <summary>
  /// Collection of RevitMaterials
  /// </summary>
  public class RevitMaterialCollection : List<RevitMaterial>
  {
  }
}
