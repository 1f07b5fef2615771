/*
 * Treats two exclusion causes as equal when both ObjectKindId and Distance match. The hash
 * combines those same two fields, so equal causes hash alike.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Spreading;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class ExcludedSPAreaCauseEqualityComparer : IEqualityComparer<ExcludedSPAreaCause>
	{
		public bool Equals(ExcludedSPAreaCause x, ExcludedSPAreaCause y)
		{
			return x.ObjectKindId == y.ObjectKindId && x.Distance == y.Distance;
		}

		public int GetHashCode(ExcludedSPAreaCause obj)
		{
			return obj.Distance.GetHashCode() * 29 + obj.ObjectKindId.GetHashCode();
		}
	}
}
