/*
 * Equality comparers that treat Revit category filters, categories and element/type pairs as equal
 * when a single integer id matches, so duplicates can be removed in sets, dictionaries or LINQ
 * Distinct. Each GetHashCode hashes the same id that its Equals compares, so equal objects land in
 * the same bucket.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
namespace AlviRia.Sigma.Integrations.Revit2023.Helpers
{
    /// <summary>
    /// Compare ElementCategoryFilters
    /// </summary>
    /// <remarks>
    /// Compare the CategoryId
    /// </remarks>
    public class ElementCategoryFilterComparer : IEqualityComparer<ElementCategoryFilter>
    {
        public bool Equals(ElementCategoryFilter x, ElementCategoryFilter y)
        {
            // Only the filter's category id counts; any other setting of the two filters is
            // ignored.
            return x.CategoryId.IntegerValue.Equals(y.CategoryId.IntegerValue);
        }

        public int GetHashCode(ElementCategoryFilter obj)
        {
            int hashKey;
            try
            {
                // An int hashes to its own value, so a category id of -2000011 gives -2000011; a
                // null filter or id is caught below and hashes to 0.
                hashKey = obj.CategoryId.IntegerValue;
                hashKey = hashKey.GetHashCode();
            }
            catch (System.NullReferenceException)
            {
                hashKey = 0;
            }
            return hashKey;
        }
    }

    public class ElementTypeComparer : IEqualityComparer<(Element, ElementType)>
    {
        public bool Equals((Element, ElementType) x, (Element, ElementType) y)
        {
            // Pairs are equal when their types share an id, whatever the Element in Item1, so
            // Distinct keeps the first pair seen for each type.
            return x.Item2.Id.IntegerValue.Equals(y.Item2.Id.IntegerValue);
        }

        public int GetHashCode((Element, ElementType) obj)
        {
            int hashKey;
            try
            {
                hashKey = obj.Item2.Id.IntegerValue;
                hashKey = hashKey.GetHashCode();
            }
            catch (System.NullReferenceException)
            {
                hashKey = 0;
            }
            return hashKey;
        }
    }


    public class CategoryComparer : IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y)
        {
            return x.Id.IntegerValue.Equals(y.Id.IntegerValue);
        }

        public int GetHashCode(Category obj)
        {
            int hashKey;
            try
            {
                hashKey = obj.Id.IntegerValue;
                hashKey = hashKey.GetHashCode();
            }
            catch (System.NullReferenceException)
            {
                hashKey = 0;
            }
            return hashKey;
        }
    }
}
