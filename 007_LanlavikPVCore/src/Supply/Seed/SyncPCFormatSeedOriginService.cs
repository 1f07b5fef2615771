/*
 * Turns the seed origin changes of a sync run into PC Format records for down synchronization to
 * mobile devices. UpdateData sets the shared sync context and marks the service caller as PC
 * synchronization. It then passes the deleted, added and updated seed origins to
 * SyncPCFormatService, one batch per status. One parameters object is used for all three batches,
 * and only its SyncStatus changes between calls. Errors from each batch are merged into the output
 * BusinessResult. The returned counts come from the input collections.
 */
#region Using Directives

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#endregion Using Directives

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>
    /// Service de synchronisation des 'PC Format' pour des semences d'origine
    /// </summary>
    public class SyncPCFormatSeedOriginService : SyncServiceBase, ISyncPCFormatSeedOriginService
    {
        /// <summary>
        /// Updates the data.
        /// </summary>
        /// <param name="syncContext">The synchronize context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="switchedEntityIds">The switched entities</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>Lanlavik.PV.Sync.UpdateDataResult.</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult synchronizationResult = new UpdateDataResult();
            // The untyped inputs are cast element by element, so an element that is not a
            // SeedOrigin, or a deleted Id that is not an int, throws during the copy.
            List<SeedOrigin> addedSeedOrigins = new List<SeedOrigin>(addedEntities.Cast<SeedOrigin>());
            List<SeedOrigin> updatedSeedOrigins = new List<SeedOrigin>(updatedEntities.Cast<SeedOrigin>());
            List<SeedOrigin> deletedSeedOrigins = new List<SeedOrigin>();
            List<int> deletedSeedOriginIds = new List<int>(deletedEntityIds.Cast<int>());
            PCFormatFromEntityParameters parameters = new PCFormatFromEntityParameters();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
            // The sync context parameters must be a DeviceSyncFilter; any other type throws
            // InvalidCastException here.
            DeviceSyncFilter filter = (DeviceSyncFilter)syncContext.Parameters;
            businessResult = new BusinessResult();

            // The sync context is stored in SyncSqlQueryService and the caller kind is set before
            // any PC Format record is written, so the calls below run in synchronization mode.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.SynchronizationWithPC;

            parameters.DeviceSyncFilter = filter;
            parameters.EntityKind = Common.Mobility.EntityKind.MobilityEntity;
            parameters.PCFormatNode = Common.Mobility.PCFormatNode.SeedOrigin;
            parameters.SyncDirection = Common.Mobility.SyncMobilityDirection.DownSynchronization;
            parameters.IsSyncStatusNeeded = true;

            // Deletions are handled first, then additions, then updates; each batch is skipped
            // when empty.
            if (deletedSeedOriginIds.Any())
            {
                // delete
                foreach (int deletedSeedOriginId in deletedSeedOriginIds)
                {
                    // A deleted seed origin exists only as an Id, so stub entities carrying just
                    // that Id are built for the PC Format service.
                    deletedSeedOrigins.Add(new SeedOrigin() { Id = deletedSeedOriginId });
                }
                parameters.SyncStatus = Common.Mobility.SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(parameters, deletedSeedOrigins));
            }

            if (addedSeedOrigins.Any())
            {
                // insert
                parameters.SyncStatus = Common.Mobility.SyncStatus.Added;
                // Because parameters is shared, SyncStatus must be set before each call, or a
                // batch would be written with the status of the batch before it.
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(parameters, addedSeedOrigins));
            }

            if (updatedSeedOrigins.Any())
            {
                // update
                parameters.SyncStatus = Common.Mobility.SyncStatus.Updated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(parameters, updatedSeedOrigins));
            }

            synchronizationResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // The counts are the sizes of the input lists, not the number of records actually
            // written, and are reported even when businessResult holds errors.
            synchronizationResult.SynchronizedElementsInfos.AddedEntitiesCount = addedSeedOrigins.Count;
            synchronizationResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedSeedOriginIds.Count;
            synchronizationResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedSeedOrigins.Count;
            // The caller kind goes back to Direct before returning, so later calls in the same
            // service context are not treated as synchronization.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Direct;

            return synchronizationResult;
        }
    }
}
