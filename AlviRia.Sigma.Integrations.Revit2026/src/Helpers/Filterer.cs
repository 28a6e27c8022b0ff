/*
 * Three equality comparers for Revit objects, each treating two values as equal when the
 * underlying id's Value matches. They suit LINQ operations such as Distinct or a HashSet. When the
 * id cannot be read, GetHashCode returns 0 rather than throwing.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

#endregion Namespaces

namespace AlviRia.Sigma.Integrations.Revit2026.Helpers
{
    public class ElementCategoryFilterComparer : System.Collections.Generic.IEqualityComparer<Autodesk.Revit.DB.ElementCategoryFilter>
    {
        public bool Equals(Autodesk.Revit.DB.ElementCategoryFilter x, Autodesk.Revit.DB.ElementCategoryFilter y)
            => x.CategoryId.Value.Equals(y.CategoryId.Value);

        public int GetHashCode(Autodesk.Revit.DB.ElementCategoryFilter obj)
        {
            // A null filter, or one whose CategoryId is null, lands in hash bucket 0 instead of
            // raising an exception.
            try
            {
                return obj.CategoryId.Value.GetHashCode();
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Pairs are compared only by the element type's id, so two different elements of the same type
    /// count as duplicates. Distinct keeps the first pair seen for each type.
    /// </summary>
    public class ElementTypeComparer : System.Collections.Generic.IEqualityComparer<(Element Element, ElementType ElementType)>
    {
        public bool Equals((Element Element, ElementType ElementType) x, (Element Element, ElementType ElementType) y)
            => x.ElementType.Id.Value.Equals(y.ElementType.Id.Value);

        public int GetHashCode((Element Element, ElementType ElementType) obj)
        {
            try
            {
                return obj.ElementType.Id.Value.GetHashCode();
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Categories match on Id.Value alone, so two Category instances fetched separately for the
    /// same category compare equal.
    /// </summary>
    public class CategoryComparer : System.Collections.Generic.IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y)
            => x.Id.Value.Equals(y.Id.Value);

        public int GetHashCode(Category obj)
        {
            try
            {
                return obj.Id.Value.GetHashCode();
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
    }
}
