/*
 * Maps work teams both ways between the Common model used by callers and the BasicConcept model
 * used by data access. Id, Name, Comment, IsVisible and FarmGroupId are copied, and compositions
 * are reshaped. A null or empty list maps to an empty list, never to null.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    public static class FarmLaborTeamRuleService
    {
        public static List<BasicConcept.FarmLaborTeam.FarmLaborTeam> Convert(FarmLaborTeamCollection farmLaborTeams)
        {
            if (farmLaborTeams.IsNullOrEmpty()) return new List<BasicConcept.FarmLaborTeam.FarmLaborTeam>();
            // Each element goes through the single-team Convert overload further down.
            return farmLaborTeams.Select(flt => Convert(flt)).ToList();
        }

        /// <summary>
        /// Each composition keeps its harvest year and flattens its FarmLabors to their ids: two
        /// labors with ids A and B give ThirdIds [A, B].
        /// </summary>
        private static List<BasicConcept.FarmLaborTeam.FarmLaborTeamComposition> ConvertComposition(List<Common.Third.FarmLaborTeam.FarmLaborTeamComposition> compositions)
        {
            if (compositions.IsNullOrEmpty()) return new List<BasicConcept.FarmLaborTeam.FarmLaborTeamComposition>();
            return compositions.Select(c => new BasicConcept.FarmLaborTeam.FarmLaborTeamComposition
            {
                HarvestYearId = c.HarvestYearId,
                ThirdIds = c.FarmLabors.Select(fl => fl.Id).ToList(),
            }).ToList();
        }

        /// <summary>
        /// A new collection is created even for null input, so callers get an empty collection
        /// rather than null.
        /// </summary>
        public static FarmLaborTeamCollection Convert(List<BasicConcept.FarmLaborTeam.FarmLaborTeam> farmLaborTeams)
        {
            var result = new FarmLaborTeamCollection();
            if (farmLaborTeams.IsNullOrEmpty()) return result;
            result.AddRange(farmLaborTeams.Select(flt => new Common.Third.FarmLaborTeam.FarmLaborTeam
            {
                Id = flt.Id,
                Name = flt.Name,
                Comment = flt.Comment,
                IsVisible = flt.IsVisible,
                FarmGroupId = flt.FarmGroupId,
                Compositions = FarmLaborTeamRuleService.ConvertComposition(flt.Compositions),
            }));
            return result;
        }

        private static List<Common.Third.FarmLaborTeam.FarmLaborTeamComposition> ConvertComposition(List<BasicConcept.FarmLaborTeam.FarmLaborTeamComposition> compositions)
        {
            if (compositions.IsNullOrEmpty()) return new List<Common.Third.FarmLaborTeam.FarmLaborTeamComposition>();
            // Reverses the flattening: each third id becomes a FarmLaborTeamFarmLabor carrying
            // only that Id, so ThirdIds [A, B] yields two labors with no other data.
            return compositions.Select(c => new Common.Third.FarmLaborTeam.FarmLaborTeamComposition
            {
                HarvestYearId = c.HarvestYearId,
                FarmLabors = c.ThirdIds.Select(thirdId => new Common.Third.FarmLaborTeam.FarmLaborTeamFarmLabor() { Id = thirdId }).ToList(),
            }).ToList();
        }

        /// <summary>
        /// Copies one team field by field, converting its compositions through ConvertComposition.
        /// </summary>
        public static BasicConcept.FarmLaborTeam.FarmLaborTeam Convert(Common.Third.FarmLaborTeam.FarmLaborTeam flt)
        {
            return new BasicConcept.FarmLaborTeam.FarmLaborTeam
            {
                Id = flt.Id,
                Name = flt.Name,
                Comment = flt.Comment,
                IsVisible = flt.IsVisible,
                FarmGroupId = flt.FarmGroupId,
                Compositions = ConvertComposition(flt.Compositions),
            };
        }
    }
}
