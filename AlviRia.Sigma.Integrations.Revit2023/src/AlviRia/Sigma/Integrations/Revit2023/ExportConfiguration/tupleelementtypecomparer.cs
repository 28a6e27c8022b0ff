/*
 * An equality comparer for element and type pairs that compares only the type's integer id and
 * ignores the Element part.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration
{
    class TupleElementTypeComparer : IEqualityComparer<(Element Element, ElementType ElementType)>
    {
        public bool Equals((Element Element, ElementType ElementType) x, (Element Element, ElementType ElementType) y)
        {
            //Types can be null, so return true
            if (x.ElementType == null || y.ElementType == null)
            {
                // A pair with a null type counts as equal to any other pair.
                return true;
            }

            return x.ElementType.Id.IntegerValue.Equals(y.ElementType.Id.IntegerValue);
        }

        public int GetHashCode((Element Element, ElementType ElementType) obj)
        {
            // A null type hashes to 0, and any other type hashes to its integer id.
            return obj.ElementType?.Id.IntegerValue ?? 0;
        }
    }
}
