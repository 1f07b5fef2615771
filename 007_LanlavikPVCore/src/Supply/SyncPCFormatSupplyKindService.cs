/*
 * Sends a batch of supply kind changes received during a synchronization to the PC Format sync
 * service, then reports per-kind counts. UpdateData casts the inputs to typed lists and sets up
 * one PCFormatFromEntityParameters object for the supply kind node, the host direction and the
 * device filter carried by the sync context. It issues one AddPCFormatFromEntities call for each
 * non-empty change kind (deleted, then added, then updated) and merges each BusinessResult into
 * the out parameter. The shared sync SQL context and the Sync caller kind are set before these
 * calls, and the caller kind is reset at the end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>Service de synchronisation des familles de produit PC Format</summary>
    public class SyncPCFormatSupplyKindService : SyncServiceBase, ISyncPCFormatSupplyKindService
    {
        /// <summary>
        /// Counts in the result are taken from the inputs; the outcome of the PC Format calls is
        /// only in businessResult.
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

            // Cast throws on the first element that is not a SupplyKind, before any static state
            // is touched.
            List<SupplyKind> addedSupplyKinds = new List<SupplyKind>(addedEntities.Cast<SupplyKind>());
            List<SupplyKind> updatedSupplyKinds = new List<SupplyKind>(updatedEntities.Cast<SupplyKind>());
            List<SupplyKind> deletedSupplyKinds = new List<SupplyKind>();
            // Ids must be boxed ints; duplicates are neither removed nor merged, so they raise the
            // deleted count.
            List<int> deletedIds = new List<int>(deletedEntityIds.Cast<int>());
            PCFormatFromEntityParameters pcFormatParameters = new PCFormatFromEntityParameters();
            // The context parameters must be a DeviceSyncFilter or this cast throws.
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
            businessResult = new BusinessResult();

            // Assigned before any PC Format call, so those calls see this static context and the
            // Sync caller kind.
            SyncSqlQueryService.CurrentSyncContext = syncContext;            
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            pcFormatParameters.DeviceSyncFilter = deviceSyncFilter;
            pcFormatParameters.EntityKind = EntityKind.Supply;
            pcFormatParameters.PCFormatNode = PCFormatNode.SupplyKind;
            pcFormatParameters.SyncDirection = SyncMobilityDirection.Host;
            pcFormatParameters.IsSyncStatusNeeded = true;

            // Calls run in the order deleted, added, updated, each on the same parameters object
            // with a new SyncStatus.
            if (deletedIds.Any())
            {
                foreach (int id in deletedIds)
                {
                    // Deleted supply kinds are known only by id, so each stub carries just Id.
                    deletedSupplyKinds.Add(new SupplyKind() { Id = id });
                }

                pcFormatParameters.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, deletedSupplyKinds));
            }

            if (addedSupplyKinds.Any())
            {
                pcFormatParameters.SyncStatus = SyncStatus.Added;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, addedSupplyKinds));
            }

            if (updatedSupplyKinds.Any())
            {
                pcFormatParameters.SyncStatus = SyncStatus.Updated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, updatedSupplyKinds));
            }

            // Example: no additions, 4 updates and one deleted id give counts 0, 4 and 1.
            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            result.SynchronizedElementsInfos.AddedEntitiesCount = addedSupplyKinds.Count;
            result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedIds.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedSupplyKinds.Count;

            // Reset to NotSync regardless of the caller kind in place before this method ran.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.NotSync;



            return result;
        }
    }
}
