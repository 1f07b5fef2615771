/*
 * Loads farm labor teams for a set of farm groups through the DAL service, builds lookup copies
 * whose compositions can be narrowed to one harvest year, and saves a batch of teams after
 * renaming any whose name the data access check flags. The three methods share no state, and each
 * call creates its own result objects and helpers.
 */
namespace Lanlavik.PV.Core.Third.FarmLaborTeam;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Farm Labor Team Service implements IFarmLaborTeamService.
/// </summary>
/// <seealso cref="Lanlavik.ServiceModel.ServiceBase" />
/// <seealso cref="Lanlavik.PV.Core.Third.FarmLaborTeam.IFarmLaborTeamService" />
public class FarmLaborTeamService : ServiceBase, IFarmLaborTeamService
{
    /// <inheritdoc />
    public BusinessResult<FarmLaborTeamCollection> Load(HashSet<Guid> farmGroupIds)
    {
        return FarmLaborTeamDalService.Load(farmGroupIds);
    }

    /// <inheritdoc />
    public BusinessResult<LookupFarmLaborTeamCollection> LoadFarmLaborTeams(LookupFarmLaborTeamFilter lookupFarmLaborTeamFilter)
    {
        BusinessResult<LookupFarmLaborTeamCollection> brGlobal = new()
        {
            Value = new LookupFarmLaborTeamCollection(),
        };
        
        // FarmGroupIds may be null, and then null is passed on to the DAL load.
        BusinessResult<FarmLaborTeamCollection> br = FarmLaborTeamDalService.Load(lookupFarmLaborTeamFilter.FarmGroupIds?.ToHashSet());
        brGlobal.Merge(br);
        // On failure the caller still gets the errors merged into brGlobal, together with an empty
        // lookup collection.
        if (!br.IsSuccess)
        {
            return brGlobal;
        }

        bool hasHarvestYearId = !lookupFarmLaborTeamFilter.HarvestYearId.IsNullOrEmpty();
        
        br.Value.ForEach(item =>
        {
            IEnumerable<FarmLaborTeamComposition> compositions = item.Compositions.AsEnumerable();
            if (hasHarvestYearId)
            {
                // For example, a team with compositions in two harvest years keeps only the one
                // matching the filter, and a team with no match is still added with an empty list.
                compositions = compositions.Where(c => c.HarvestYearId.IsEqual(lookupFarmLaborTeamFilter.HarvestYearId));
            }
            LookupFarmLaborTeam lookup = new()
            {
                Id = item.Id,
                Name = item.Name,
                IsVisible = item.IsVisible,
                FarmGroupId = item.FarmGroupId,
                Compositions = compositions.ToList(),
            };
            brGlobal.Value.Add(lookup);
        });
        
        return brGlobal;
    }

    /// <inheritdoc />
    public BusinessResult Merge(List<FarmLaborTeam> entities)
    {
        BusinessResult br = new();

        // A null or empty list returns a new result with nothing merged and nothing saved.
        if (entities.IsNullOrEmpty())
        {
            return br;
        }
        
        PV.BasicConcept.FarmLaborTeam.FarmLaborTeamDataAccess dataAccess = new();
        Common.CommonRule commonRule = new();
        
        foreach (FarmLaborTeam item in entities)
        {
            BusinessResult<bool> nameResult = dataAccess.CheckName(FarmLaborTeamRuleService.Convert(item));
            br.Merge(nameResult);

            // A true value means CheckName reported a name clash, and a replacement name is then
            // chosen against every name in the batch, including names already changed earlier in
            // this loop.
            if (nameResult.Value)
            {
                string availableName = commonRule.FindAvailableName(item.Name, entities.Select(item => item.Name));
                item.Name = availableName;
            }
            
            // Every entity is updated whether or not its name check succeeded, and all results
            // merge into br, so one failure does not stop the rest.
            br.Merge(FarmLaborTeamDalService.Update(item));
        }
        
        return br;
    }
}
