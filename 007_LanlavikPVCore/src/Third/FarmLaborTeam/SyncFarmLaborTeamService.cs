namespace Lanlavik.PV.Core.Third.FarmLaborTeam;

using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Sync;
using System;
using System.Collections.Generic;

/// <summary>
/// Service layer implementing the Sync Service for farm labor team entities.
/// </summary>
/// <seealso cref="Lanlavik.PV.Sync.SyncPCServiceBase{Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeamCollection, Lanlavik.PV.Common.BusinessFilter.FilterBase}" />
/// <seealso cref="Lanlavik.PV.Core.Third.FarmLaborTeam.ISyncFarmLaborTeamService" />
public class SyncFarmLaborTeamService : SyncPCServiceBase<FarmLaborTeam, FarmLaborTeamCollection, FilterBase>, ISyncFarmLaborTeamService
{
    /// <inheritdoc/>
    protected override BusinessResult AddEntities(FarmLaborTeamCollection addedEntities, FilterBase? filter)
    {
        // Additions, deletions, loads and updates all go to the sync-specific data access calls,
        // and the filter is used only when loading.
        return FarmLaborTeamDalService.AddSync(addedEntities);
    }

    /// <inheritdoc/>
    protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, FilterBase? filter)
    {
        return FarmLaborTeamDalService.DeleteSync(deletedEntityIds);
    }

    /// <inheritdoc/>
    protected override BusinessResult<FarmLaborTeamCollection> LoadEntities(FilterBase? filter)
    {
        return FarmLaborTeamDalService.LoadSync(filter);
    }

    /// <inheritdoc/>
    protected override BusinessResult UpdateEntities(FarmLaborTeamCollection updatedEntities, FilterBase? filter)
    {
        return FarmLaborTeamDalService.UpdateSync(updatedEntities);
    }

    /// <summary>
    /// Gets the farm group filter queries for the CT table.
    /// </summary>
    /// <returns>The map describing any CT filter.</returns>
    public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
    {
        // Builds, per sync version, the farm group filter queries for the PV.FarmLaborTeam
        // change-tracking table.
        return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.FarmLaborTeam", false);
    }
}
