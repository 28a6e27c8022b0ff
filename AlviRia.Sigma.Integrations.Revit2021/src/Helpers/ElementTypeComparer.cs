/*
 * Compares element/type pairs only by the type's integer id and ignores the element, so
 * deduplicating a list of pairs keeps one pair per element type.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2021.Helpers
{
    public class ElementTypeComparer : IEqualityComparer<(Element element, ElementType type)>
    {
        public bool Equals((Element element, ElementType type) x, (Element element, ElementType type) y)
        {
            return x.type.Id.IntegerValue.Equals(y.type.Id.IntegerValue);
        }

        public int GetHashCode((Element element, ElementType type) obj)
        {
            try
            {
                return obj.type.Id.IntegerValue.GetHashCode();
            }
            catch (NullReferenceException)
            {
                // A pair whose type is null, or has a null Id, hashes to 0 instead of throwing.
                return 0;
            }
        }
    }
}
