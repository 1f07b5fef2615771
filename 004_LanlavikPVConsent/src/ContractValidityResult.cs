/*
 * Result of a contract check: a validity flag plus reasons, which may be null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Consent
{
	public sealed record ContractValidityResult
	{
		public bool IsValid { get; set; }
		public List<InvalidityReason>? InvalidityReasons { get; set; }
	}
}
