/*
 * Treats two element category filters as equal when the categories they filter on have the same
 * integer id, so duplicate filters for one category collapse to one.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2021.Helpers
{
    public class ElementCategoryFilterComparer : IEqualityComparer<ElementCategoryFilter>
    {
        public bool Equals(ElementCategoryFilter x, ElementCategoryFilter y)
        {
            return x.CategoryId.IntegerValue.Equals(y.CategoryId.IntegerValue);
        }

        public int GetHashCode(ElementCategoryFilter obj)
        {
            try
            {
                return obj.CategoryId.IntegerValue.GetHashCode();
            }
            catch (NullReferenceException)
            {
                // A null filter, or one whose CategoryId is null, hashes to 0 instead of throwing.
                return 0;
            }
        }
    }
}
