/*
 * Prepares new harvest movements and checks the thirds chosen for them against a lookup of
 * external thirds. Errors are collected in a returned BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;

namespace Lanlavik.PV.Core.Action
{
	public static class HarvestMovementRule
	{
		/// <summary>
		/// Overwrites the movement's Id with a fresh Guid, sets the given links and unit, and
		/// clears Code to empty and ThirdId to null.
		/// </summary>
		public static void InitializeDefaultValues(HarvestMovement newHarvestMovement, Guid unitId, Guid actionId, Guid harvestId, Guid supportId)
		{
			newHarvestMovement.Id = Guid.NewGuid();
			newHarvestMovement.ActionId = actionId;
			newHarvestMovement.HarvestId = harvestId;
			newHarvestMovement.SupportId = supportId;
			newHarvestMovement.Code = string.Empty;
			newHarvestMovement.ThirdId = null;
			newHarvestMovement.UnitId = unitId;
		}

		public static BusinessResult CheckThirdInHarvestMovement(LookupExternalThirdCollection lookupExternalThirds, List<Guid> thirdIds)
		{
			ParameterHelper.CheckNullParameter(lookupExternalThirds, "lookupExternalThirds");

			BusinessResult br = new BusinessResult();

			// Adds at most one error here, because the loop stops at the first lookup third
			// without the PriceProvider flag.
			foreach (LookupExternalThird externalThird in lookupExternalThirds)
			{
				if (!externalThird.ThirdKind.HasFlag(ThirdKinds.PriceProvider))
				{
					br.AddError(() => externalThird.Id, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Action.HarvestMovement.InputHarvestMovementControl.ThirdBlNotAvailable");
					break;
				}
			}

			// Each requested third must exist in the lookup; the loop stops at the first one that
			// doesn't, so this adds at most one more error.
			foreach (Guid thirdId in thirdIds)
			{
				if (!lookupExternalThirds.Exists(externalThird => externalThird.Id == thirdId) || lookupExternalThirds.IsNullOrEmpty())
				{
					br.AddError(() => thirdId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Action.HarvestMovement.InputHarvestMovementControl.ThirdBlNotAvailable");
					break;
				}
			}

			return br;
		}
	}
}
