/*
 * Turns added, updated and deleted work teams into JSON records for mobile sync, each tagged with
 * a sync status. GUIDs are written in the "B" format, which wraps them in braces. Comment is not
 * carried over to the JSON record.
 */
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    public static class SyncFarmLaborTeamConverter
    {
        /// <summary>
        /// Each composition keeps its harvest year and lists its labors' ids as strings.
        /// </summary>
        private static JsonLabourTeam Convert(Common.Third.FarmLaborTeam.FarmLaborTeam farmLaborTeam, string syncStatus)
        {
            return new JsonLabourTeam()
            {
                Id = farmLaborTeam.Id.ToString("B"),
                Name = farmLaborTeam.Name,
                FarmGroupId = farmLaborTeam.FarmGroupId.ToString("B"),
                IsVisible = farmLaborTeam.IsVisible,
                SyncStatus = syncStatus,
                Compositions = farmLaborTeam.Compositions.Select(comp => new JsonLabourTeamComposition
                {
                    HarvestYearId = comp.HarvestYearId.ToString("B"),
                    ThirdIds = comp.FarmLabors.Select(fl => fl.Id.ToString("B")).ToList(),
                }).ToList(),
            };
        }

        public static List<JsonLabourTeam> Convert(IEnumerable<Common.Third.FarmLaborTeam.FarmLaborTeam> addedTeams, IEnumerable<Common.Third.FarmLaborTeam.FarmLaborTeam> updatedTeams, IEnumerable<Guid> deletedTeamIds)
        {
            var result = new List<JsonLabourTeam>();
            // The output order is fixed: all added teams first, then updated ones, then deletions.
            foreach (var flt in addedTeams) result.Add(Convert(flt, SPSyncStatus.Added));
            foreach (var flt in updatedTeams) result.Add(Convert(flt, SPSyncStatus.Updated));
            // A deletion needs only the id, so a bare team with only Id set is converted, and its
            // other fields keep their default values.
            foreach (var fltId in deletedTeamIds) result.Add(Convert(new Common.Third.FarmLaborTeam.FarmLaborTeam { Id = fltId }, SPSyncStatus.Deleted));
            return result;
        }
    }
}
