/*
 * Static helpers for farm labor teams that give a team a new id, its farm group and one empty
 * composition per harvest year, and that read the farm group's display label and the right type to
 * apply.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
	public static class FarmLaborTeamRule
	{
		public static void InitializeDefaultValues(Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam farmLaborTeam, Guid farmGroupId, IEnumerable<Guid> harvestYearIds)
		{
            ParameterHelper.CheckNullParameter(farmLaborTeam, "farmLaborTeam");
			// A new Id is assigned on every call, so calling this on a saved team would change its
			// identity.
			farmLaborTeam.Id = Guid.NewGuid();
            if (farmGroupId != Guid.Empty)
            {
                farmLaborTeam.FarmGroupId = farmGroupId;
            }            
            // Existing compositions are kept and new ones are appended, so repeating a harvest
            // year id adds a duplicate composition for that year.
            farmLaborTeam.Compositions = farmLaborTeam.Compositions ?? new List<FarmLaborTeamComposition>();
            farmLaborTeam.IsVisible = true;

			if (harvestYearIds != null)
			{
				foreach (Guid harvestYearId in harvestYearIds)
				{
					farmLaborTeam.Compositions.Add(new FarmLaborTeamComposition { HarvestYearId = harvestYearId, FarmLabors = new List<FarmLaborTeamFarmLabor>()});
				}
			}
		}
		public static RightType GetFarmGroupOverrideRightType(FarmGroupDisplayInfo farmGroupDisplayInfo, bool isLookupModal)
		{
			RightType rightType = farmGroupDisplayInfo.FarmGroupRightType;

			// In a lookup modal, rights at or above Read are capped at Read, while lower rights
			// are returned unchanged. This depends on RightType values being ordered by strength.
			if (isLookupModal && rightType >= RightType.Read)
			{
				return RightType.Read;
			}

			return rightType;
		}

        public static string GetFarmGroupLabel(FarmGroupDisplayInfo farmGroupDisplayInfo)
        {
            return farmGroupDisplayInfo.FarmGroupHeaderLabel;
        }
	}
}
