/*
 * Equality comparers that treat Revit category filters, element and type pairs, and categories as
 * equal when the integer values of their ids match. They suit hashed collections or LINQ calls
 * such as Distinct. Each GetHashCode hashes the same integer its Equals compares, so equal objects
 * share a bucket.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2022.Helpers
{
    public class ElementCategoryFilterComparer : IEqualityComparer<ElementCategoryFilter>
    {
        public bool Equals(ElementCategoryFilter x, ElementCategoryFilter y) => x.CategoryId.IntegerValue.Equals(y.CategoryId.IntegerValue);

        public int GetHashCode(ElementCategoryFilter obj)
        {
            try
            {
                // A null filter or a null CategoryId raises NullReferenceException here, which is
                // turned into hash 0.
                return obj.CategoryId.IntegerValue.GetHashCode();
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Only the type half of the pair is compared, so two pairs with different elements but the
    /// same type id are equal, and Distinct keeps one pair per type.
    /// </summary>
    public class ElementTypeComparer : IEqualityComparer<(Element element, ElementType elementType)>
    {
        public bool Equals((Element element, ElementType elementType) x, (Element element, ElementType elementType) y) => x.elementType.Id.IntegerValue.Equals(y.elementType.Id.IntegerValue);

        public int GetHashCode((Element element, ElementType elementType) obj)
        {
            try
            {
                return obj.elementType.Id.IntegerValue.GetHashCode();
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
    }

    public class CategoryComparer : IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y) => x.Id.IntegerValue.Equals(y.Id.IntegerValue);

        public int GetHashCode(Category obj)
        {
            try
            {
                return obj.Id.IntegerValue.GetHashCode();
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
    }
}
