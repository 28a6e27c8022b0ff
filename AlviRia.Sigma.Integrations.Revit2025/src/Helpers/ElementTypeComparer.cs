/*
 * Equality comparer over (element, element type) pairs that looks only at the type's id, so pairs
 * from different elements that share one type count as duplicates, leaving one pair per type after
 * Distinct.
 */
#region Namespace Declarations

using System.Collections.Generic;
using Autodesk.Revit.DB;

#endregion

namespace AlviRia.Sigma.Integrations.Revit2026.Helpers
{
	public class ElementTypeComparer : IEqualityComparer<(Element, ElementType)>
	{
		#region IEqualityComparer Implementation

		public bool Equals((Element, ElementType) x, (Element, ElementType) y)
		{
			return x.Item2.Id.IntegerValue.Equals(y.Item2.Id.IntegerValue);
		}

		public int GetHashCode((Element, ElementType) obj)
		{
		    int hashCode = 0;
		    try
		    {
			    // The first item of the pair is never read; a null type or id gives a hash of 0
			    // through the catch.
			    hashCode = obj.Item2.Id.IntegerValue;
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
