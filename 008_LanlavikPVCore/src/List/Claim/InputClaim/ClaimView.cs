/*
 * Validates the claim view by hooking the instance-property Validating event in the static
 * constructor; the handler checks required fields on the entity being updated and merges any
 * violations into the event's result.
 */
using System;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Claim.InputClaim
{
	/// <summary>
	/// Represents entity view of claim .
	/// </summary>
	public partial class ClaimView : EntityViewBase<PV.Common.List.Claim.Claim>
	{
		static ClaimView()
		{
			ClaimViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<PV.Common.List.Claim.Claim, ClaimView>>(ClaimViewInstance_Validating);
		}

		private static void ClaimViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<PV.Common.List.Claim.Claim, ClaimView> e)
		{
			// Checks UpdatingEntity; only a result with violations is merged, so a clean check
			// leaves e.BusinessResult unchanged.
			Data.BusinessResult result = ClaimRule.CheckRequiredFields(e.EntityView.UpdatingEntity);
			if (result.HasViolations())
			{
				e.BusinessResult.Merge(result);
			}
		}
	}
}
