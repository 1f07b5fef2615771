using Lanlavik.PV.Common.List.Claim;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Claim
{
	/// <summary>
	/// Represents the lookup claim view.
	/// </summary>
	public class LookupClaimView : EntityViewBase<LookupClaim>
	{
	}
}
