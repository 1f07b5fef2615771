/*
 * Treats two business violations as equal when their messages match, so duplicate messages can be
 * dropped from a set.
 */
namespace Lanlavik.PV.Core.Parcels.Islet
{
	using System.Collections.Generic;
	using Lanlavik.Data.Internal;

	public class BusinessViolationComparer : IEqualityComparer<BusinessViolation>
	{
		public bool Equals(BusinessViolation x, BusinessViolation y)
		{
			return x.Message == y.Message;
		}

		public int GetHashCode(BusinessViolation obj)
		{
			return obj.Message.GetHashCode();
		}
	}
}
