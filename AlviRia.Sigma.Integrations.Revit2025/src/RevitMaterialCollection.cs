/*
 * Plain list of RevitMaterial objects with no added members.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2026;

public class RevitMaterialCollection : List<RevitMaterial>
{
}
