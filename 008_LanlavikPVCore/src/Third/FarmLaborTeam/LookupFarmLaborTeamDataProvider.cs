/*
 * Supplies lookup labor teams: it loads them through IFarmLaborTeamService, then narrows and
 * orders the teams that are shown using the filter.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    public class LookupFarmLaborTeamDataProvider : DataProviderBase<Guid, LookupFarmLaborTeam, LookupFarmLaborTeamFilter>
    {
        public static readonly BusinessDataProviderDescription<LookupFarmLaborTeamDataProvider> Description = new BusinessDataProviderDescription<LookupFarmLaborTeamDataProvider>(ObjectScope.Module);

        protected override BusinessResult<IEnumerable<LookupFarmLaborTeam>> LoadEntities(LookupFarmLaborTeamFilter parameters, LoadingKind loadingKind)
        {
            BusinessResult<IEnumerable<LookupFarmLaborTeam>> result = new BusinessResult<IEnumerable<LookupFarmLaborTeam>>();
            // The service result's value becomes this result's value, and the service result is
            // merged into it so the caller gets a single result.
            BusinessResult<LookupFarmLaborTeamCollection> loadTeamsResult = this.InstanceOf<IFarmLaborTeamService>().LoadFarmLaborTeams(parameters);

            result.Value = loadTeamsResult.Value;
            result.Merge(loadTeamsResult);

            return result;
        }

        protected override IEnumerable<LookupFarmLaborTeam> GetDisplayableEntities(IEnumerable<LookupFarmLaborTeam> values, LookupFarmLaborTeamFilter parameters)
        {
            // The filters are applied lazily and combine with AND. First only visible teams are
            // kept, then only teams in the listed farm groups when that list is non-empty, since
            // null or empty means any group. Then, when the filter has a harvest year, only teams
            // with a composition for that year are kept. The result is ordered by Name.
            IEnumerable<LookupFarmLaborTeam> filteredTeams = values.Where(item => item.IsVisible);

            if (parameters?.FarmGroupIds != null && parameters.FarmGroupIds.Count > 0)
            {
                filteredTeams = filteredTeams.Where(item => parameters.FarmGroupIds.Contains(item.FarmGroupId));
            }

            if (!GuidHelper.IsNullOrEmpty(parameters?.HarvestYearId))
            {
                filteredTeams = filteredTeams.Where(item => item.Compositions.Any(c => GuidHelper.IsEqual(c.HarvestYearId, parameters.HarvestYearId)));
            }

            return filteredTeams.OrderBy(c => c.Name);
        }
    }
}
