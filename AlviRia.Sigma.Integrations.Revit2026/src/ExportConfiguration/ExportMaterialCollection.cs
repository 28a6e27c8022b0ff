/*
 * Keys export materials by their own Id; the indexer returns null for a missing key, and adding a
 * duplicate Id throws.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

public class ExportMaterialCollection : Dictionary<int, ExportMaterial>
{
    public new ExportMaterial this[int key] => ContainsKey(key) ? base[key] : null;

    public ExportMaterial Add(ExportMaterial material)
    {
        Add(material.Id, material);
        return material;
    }
}
