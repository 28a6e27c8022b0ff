/*
 * Equality comparer that treats two Revit categories as equal when the integer values of their
 * element ids match, so sets or Distinct calls merge duplicate categories.
 */
#region Namespace Declarations

using System.Collections.Generic;
using Autodesk.Revit.DB;

#endregion

namespace AlviRia.Sigma.Integrations.Revit2026.Helpers
{
	public class CategoryComparer : IEqualityComparer<Category>
	{
		#region IEqualityComparer Implementation

		public bool Equals(Category x, Category y)
		{
			return x.Id.IntegerValue.Equals(y.Id.IntegerValue);
		}

		public int GetHashCode(Category obj)
		{
		    int hashCode;
		    try
		    {
			    // A null category or id throws here and is caught below, giving a hash of 0.
			    hashCode = obj.Id.IntegerValue;
			    hashCode = hashCode.GetHashCode();
		    }
		    catch (System.NullReferenceException)
		    {
			    hashCode = 0;
		    }
		    return hashCode;
		}

		#endregion
	}
}
