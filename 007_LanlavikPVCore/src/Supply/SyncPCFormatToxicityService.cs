/*
 * Sends a batch of toxicity changes from a synchronization to the PC Format sync service and
 * returns how many of each kind were received. UpdateData casts the incoming collections and
 * prepares a single PCFormatFromEntityParameters object with the toxicity node, the host direction
 * and the device filter from the sync context. For deletions, additions and updates, in that
 * order, it calls AddPCFormatFromEntities only when the list is not empty, and merges each
 * BusinessResult into the out parameter. The static sync context and the Sync caller kind are in
 * effect during these calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>Service de synchronisation des toxicités PC Format</summary>
    public class SyncPCFormatToxicityService : SyncServiceBase, ISyncPCFormatToxicityService
    {
        /// <summary>
        /// The counts returned come from the input lists; failures of the PC Format calls are
        /// reported in businessResult only.
        /// </summary>
        public override UpdateDataResult UpdateData(SyncContext syncContext, 
                                                        IEnumerable addedEntities, 
                                                        IEnumerable updatedEntities,
                                                        IEnumerable deletedEntityIds,
                                                        Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");
            UpdateDataResult result = new UpdateDataResult();

            // A non-Toxicity element makes Cast throw here, before the static sync context is set.
            List<Toxicity> addedToxicities = new List<Toxicity>(addedEntities.Cast<Toxicity>());
            List<Toxicity> updatedToxicities = new List<Toxicity>(updatedEntities.Cast<Toxicity>());
            List<Toxicity> deletedToxicities = new List<Toxicity>();
            // Deleted ids are expected as boxed ints, and duplicates each add to the deleted
            // count.
            List<int> deletedIds = new List<int>(deletedEntityIds.Cast<int>());
            PCFormatFromEntityParameters pcFormatParameters = new PCFormatFromEntityParameters();
            // This cast throws unless the context parameters hold a DeviceSyncFilter.
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
            businessResult = new BusinessResult();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();

            // Set ahead of the PC Format calls, which then run under this context and the Sync
            // caller kind.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            pcFormatParameters.DeviceSyncFilter = deviceSyncFilter;
            pcFormatParameters.EntityKind = EntityKind.Supply;
            pcFormatParameters.PCFormatNode = PCFormatNode.Toxicity;
            pcFormatParameters.SyncDirection = SyncMobilityDirection.Host;
            pcFormatParameters.IsSyncStatusNeeded = true;

            // Deleted entries go first, then added, then updated; the shared parameters object
            // differs between calls only in SyncStatus.
            if (deletedIds.Any())
            {
                foreach (int id in deletedIds)
                {
                    // Deleted toxicities arrive as ids, so each stub holds only Id.
                    deletedToxicities.Add(new Toxicity() {Id = id});
                }

                pcFormatParameters.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, deletedToxicities));
            }

            if (addedToxicities.Any())
            {
                pcFormatParameters.SyncStatus = SyncStatus.Added;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, addedToxicities));
            }

            if (updatedToxicities.Any())
            {
                pcFormatParameters.SyncStatus = SyncStatus.Updated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, updatedToxicities));
            }

            // Example: 1 added, 2 updated and no deleted ids give counts 1, 2 and 0, and the
            // deletion call is skipped.
            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            result.SynchronizedElementsInfos.AddedEntitiesCount = addedToxicities.Count;
            result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedIds.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedToxicities.Count;

            // Set to NotSync unconditionally rather than restored to its entry value.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.NotSync;

            return result;
        }
    }
}
