/*
 * Declares three farm labor team operations: loading the teams of a set of farm group ids, loading
 * lookup teams through a filter, and merging a list of teams. Each returns its outcome as a
 * BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    /// <summary>
    /// Contrat du service FarmLaborTeamService
    /// </summary>
    public interface IFarmLaborTeamService
    {
        BusinessResult<FarmLaborTeamCollection> Load(HashSet<Guid> farmGroupIds);

        BusinessResult<LookupFarmLaborTeamCollection> LoadFarmLaborTeams(LookupFarmLaborTeamFilter lookupFarmLaborTeamFilter);

        BusinessResult Merge(List<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam> entities);
    }
}
