/*
 * Maps labor teams between the domain FarmLaborTeam and the flat ApiFarmLaborTeam form. Serialize
 * turns one team into a JSON string, keeps only compositions that have labors, and reduces each
 * labor to its Id. Convert goes the other way for a list of teams, rebuilding compositions with
 * id-only labor objects. When a set of harvest-year ids is given, Convert also pads and reorders
 * each team's compositions to match that set.
 */
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam.InputFarmLaborTeam
{
    public static class ApiFarmLaborTeamHelper
    {
        /// <summary>
        /// Returns null for a null team; otherwise returns the JSON text of the team's
        /// ApiFarmLaborTeam form.
        /// </summary>
        public static string Serialize(Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam farmLaborTeam)
        {
            if (farmLaborTeam == null)
            {
                return null;
            }

            ApiFarmLaborTeam api = new ApiFarmLaborTeam
            {
                Id = farmLaborTeam.Id,
                Name = farmLaborTeam.Name,
                Comment = farmLaborTeam.Comment,
                IsVisible = farmLaborTeam.IsVisible,
                FarmGroupId = farmLaborTeam.FarmGroupId,
            };

            // Removes compositions with null or empty labors from the caller's team itself, not
            // only from the output, so this call changes the team passed in. Every composition
            // that remains has at least one labor.
            farmLaborTeam.Compositions.RemoveAll(c => c.FarmLabors == null || c.FarmLabors.Count == 0);

            api.HarvestYearCompositions = farmLaborTeam.Compositions.Select(composition => new ApiFarmLaborTeamComposition
            {
                HarvestYearId = composition.HarvestYearId,
                FarmLaborIds = composition.FarmLabors.Select(farmLabor => farmLabor.Id).ToList(),
            })
                .ToList();

            return JsonConvert.SerializeObject(api);
        }

        /// <summary>
        /// Returns a new collection with one team per input item, in input order. A null
        /// allHarvestYearIds leaves each team's compositions exactly as they were received.
        /// </summary>
        public static FarmLaborTeamCollection Convert(List<ApiFarmLaborTeam> apiFarmLaborTeams, IEnumerable<Guid> allHarvestYearIds)
        {
            FarmLaborTeamCollection farmLaborTeams = new FarmLaborTeamCollection();

            foreach (ApiFarmLaborTeam apiFarmLaborTeam in apiFarmLaborTeams)
            {
                Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam farmLaborTeam = new Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam
                {
                    Id = apiFarmLaborTeam.Id,
                    Name = apiFarmLaborTeam.Name,
                    Comment = apiFarmLaborTeam.Comment,
                    IsVisible = apiFarmLaborTeam.IsVisible,
                    FarmGroupId = apiFarmLaborTeam.FarmGroupId,
                    Compositions = ConvertCompositions(apiFarmLaborTeam.HarvestYearCompositions),
                };

                if (allHarvestYearIds != null)
                {
                    EnsureAllHarvestYearCompositionsAndSortByYear(farmLaborTeam, allHarvestYearIds);
                }

                farmLaborTeams.Add(farmLaborTeam);
            }

            return farmLaborTeams;
        }

        private static List<FarmLaborTeamComposition> ConvertCompositions(List<ApiFarmLaborTeamComposition> apiCompositions)
        {
            List<FarmLaborTeamComposition> compositions = new List<FarmLaborTeamComposition>();

            // A missing composition list becomes an empty one, so later steps can enumerate it.
            if (apiCompositions == null)
            {
                return compositions;
            }

            foreach (ApiFarmLaborTeamComposition apiComposition in apiCompositions)
            {
                FarmLaborTeamComposition composition = new FarmLaborTeamComposition()
                {
                    HarvestYearId = apiComposition.HarvestYearId,
                    FarmLabors = apiComposition.FarmLaborIds.Select(thirdId => new FarmLaborTeamFarmLabor { Id = thirdId }).ToList()
                };
                compositions.Add(composition);
            }

            return compositions;
        }

        /// <summary>
        /// Gives the team exactly one composition per id in allHarvestYearIds, in that order.
        /// Missing years get an empty composition, years not in the set are dropped, and for a
        /// repeated year only the first composition is kept. Example: ids [A, B, C] with
        /// compositions [C(x), D(y)] give [A(empty), B(empty), C(x)]. allHarvestYearIds is
        /// enumerated twice.
        /// </summary>
        private static void EnsureAllHarvestYearCompositionsAndSortByYear(Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam farmLaborTeam, IEnumerable<Guid> allHarvestYearIds)
        {
            List<FarmLaborTeamComposition> tmpCompositions = farmLaborTeam.Compositions.ToList();
            // Any also sees compositions added earlier in this loop, so an id listed twice adds
            // only one new composition.
            foreach (Guid harvestYearId in allHarvestYearIds)
            {
                if (!tmpCompositions.Any(c => c.HarvestYearId == harvestYearId))
                {
                    FarmLaborTeamComposition composition = new FarmLaborTeamComposition
                    {
                        HarvestYearId = harvestYearId,
                        FarmLabors = new List<FarmLaborTeamFarmLabor>(),
                    };

                    tmpCompositions.Add(composition);
                }
            }

            farmLaborTeam.Compositions = new List<FarmLaborTeamComposition>();

            foreach (Guid harvestYearId in allHarvestYearIds)
            {
                FarmLaborTeamComposition composition = tmpCompositions.FirstOrDefault(item => item.HarvestYearId == harvestYearId);
                if (composition != null)
                {
                    farmLaborTeam.Compositions.Add(composition);
                }
            }
        }
    }
}
