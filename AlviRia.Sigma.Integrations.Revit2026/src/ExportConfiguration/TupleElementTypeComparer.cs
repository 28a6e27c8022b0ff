/*
 * Compares element and type pairs by the type's Id only, so pairs sharing a type count as equal. A
 * pair with a null type equals any pair and hashes to 0.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    internal class TupleElementTypeComparer : IEqualityComparer<(Element, ElementType)>
    {
        public bool Equals((Element, ElementType) x, (Element, ElementType) y)
        {
            if (x.Item2 == null || y.Item2 == null)
            {
                return true;
            }

            return x.Item2.Id.Value.Equals(y.Item2.Id.Value);
        }

        public int GetHashCode((Element, ElementType) obj)
        {
            return obj.Item2 != null ? (int)obj.Item2.Id.Value : 0;
        }
    }
}
