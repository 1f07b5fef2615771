using System;
using System.Collections;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Synchronization service of the soil kinds
    /// </summary>
    public class SyncSoilKindService : SyncServiceBase, ISyncSoilKindService
    {
        /// <summary>
        /// Loads the data to transfered.
        /// </summary>
        /// <param name="syncContext">The synchronize context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>the synchroContext</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            addedEntities = null;
            updatedEntities = new SoilKindCollection();
            // The deleted ids are always an empty list, so this service never sends deletions.
            deletedEntityIds = new List<Int32>();
            // The context is set on a static property, so it is shared by everything that reads it
            // and must be assigned before the load runs.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            businessResult = new BusinessResult();
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddUpdt;
            SoilKindCollection updatedSoilKinds = new SoilKindDalService().LoadSoilKinds(true, businessResult);

            // Everything loaded is reported as added, which replaces the empty collection assigned
            // to updatedEntities.
            addedEntities = updatedSoilKinds;
            // The last-id markers are cleared on every call, so no paging position carries over to
            // the next sync.
            syncContext.LastAddedEntityId = null;
            syncContext.LastUpdatedEntityId = null;
            syncContext.LastDeletedEntityId = null;

            return syncContext;
        }
    }

}
