/*
 * Equality comparer for category filters: two filters are equal when the integer values of their
 * category ids match, so filters built separately for the same category count as duplicates in
 * sets or Distinct.
 */
#region Namespace Declarations

using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

#endregion

namespace AlviRia.Sigma.Integrations.Revit2026.Helpers
{
	public class ElementCategoryFilterComparer : IEqualityComparer<ElementCategoryFilter>
	{
		#region IEqualityComparer Implementation

		public bool Equals(ElementCategoryFilter x, ElementCategoryFilter y)
		{
			return x.CategoryId.IntegerValue.Equals(y.CategoryId.IntegerValue);
		}

		public int GetHashCode(ElementCategoryFilter obj)
		{
		    int hashCode;
		    try
		    {
			    // If the filter or its category id is null, the exception is caught and the hash
			    // becomes 0.
			    hashCode = obj.CategoryId.IntegerValue;
			    hashCode = hashCode.GetHashCode();
		    }
		    catch (NullReferenceException)
		    {
			    hashCode = 0;
		    }
		    return hashCode;
		}

		#endregion
	}
}
