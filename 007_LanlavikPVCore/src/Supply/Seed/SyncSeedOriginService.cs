/*
 * Supplies seed origins to synchronisation as a full load: every origin returned by the data layer
 * is reported as added, and the updated and deleted outputs come back empty. Before querying, it
 * stores the sync context in the shared SyncSqlQueryService state, marked as an insert. It then
 * clears the context's last-entity markers and hands the same context back.
 */
namespace Lanlavik.PV.Core.Supply.Seed
{
    using System.Collections;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;
    using Lanlavik.PV.Common.Supply.Seed;
    
    /// <summary>
    /// Sync Seed Origin Service.
    /// </summary>
    public class SyncSeedOriginService : SyncServiceBase, ISyncSeedOriginService
    {
        /// <summary>
        /// Reload data.
        /// </summary>
        /// <param name="syncContext">The sync context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>
        /// Synchronisation context.
        /// </returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            addedEntities = null;
            // Updates and deletions are returned as empty collections rather than null, so callers
            // can enumerate them directly.
            updatedEntities = new SeedOriginCollection();
            deletedEntityIds = new List<int>();
            businessResult = new BusinessResult();

            // The filter takes its criteria from the context's parameters and asks for the sync
            // information level.
            SeedOriginFilter filter = new SeedOriginFilter() { SyncFilter = syncContext.Parameters, FilterInfoLevels = BusinessFilter.FilterInfoLevels.SyncInfo };
            
            // This is set before LoadSeedOrigins is called, so the shared query state holds this
            // context and the insert action during the load.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Insert;

            SeedOriginDalService dalService = new SeedOriginDalService();
            var result = dalService.LoadSeedOrigins(filter, null);

            addedEntities = result.Value;

            // Any violations from the load are carried into the returned result.
            businessResult.Merge(result);

            syncContext.LastAddedEntityId = null;
            syncContext.LastUpdatedEntityId = null;
            syncContext.LastDeletedEntityId = null;

            return syncContext;
        }
    }
}
