/*
 * Lookup module for labor teams that gets its data from LookupFarmLaborTeamDataProvider and shows
 * each team by its Name.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
	public class LookupFarmLaborTeamModule : LookupModuleBase<LookupFarmLaborTeamModule, LookupFarmLaborTeam, EntityViewBase<LookupFarmLaborTeam>, Guid, LookupFarmLaborTeamFilter, EntityViewBase<LookupFarmLaborTeamFilter>>
	{
		protected override LookupFarmLaborTeam KeyToEntity(Guid key)
		{
			return this.InstanceFor<LookupFarmLaborTeamDataProvider>(LookupFarmLaborTeamDataProvider.Description).GetEntity(key);
		}

		protected override IEnumerable<LookupFarmLaborTeam> LoadEntities()
		{
			BusinessResult result;
			// The module's current filter entity is passed to the provider as its parameters. Any
			// violations in the result are thrown instead of returning the entities.
			IEnumerable<LookupFarmLaborTeam> entities = this.InstanceFor<LookupFarmLaborTeamDataProvider>(LookupFarmLaborTeamDataProvider.Description).GetEntities(this.Params.Entity, out result);
			if (result.HasViolations())
			{
				this.ThrowBusinessResult(result);
			}
			return entities;
		}

		protected override string ViewToText(EntityViewBase<LookupFarmLaborTeam> view)
		{
			return view.Entity.Name;
		}
	}
}
