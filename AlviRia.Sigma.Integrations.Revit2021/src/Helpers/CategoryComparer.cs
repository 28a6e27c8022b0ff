/*
 * Treats two Revit categories as equal when their ids hold the same integer value, so hash sets
 * and Distinct calls keep one entry per category.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2021.Helpers
{
    public class CategoryComparer : IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y)
        {
            return x.Id.IntegerValue.Equals(y.Id.IntegerValue);
        }

        public int GetHashCode(Category obj)
        {
            try
            {
                return obj.Id.IntegerValue.GetHashCode();
            }
            catch (NullReferenceException)
            {
                // A null category, or one whose Id is null, hashes to 0 instead of throwing.
                return 0;
            }
        }
    }
}
