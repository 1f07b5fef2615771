/*
 * Sends a batch of risk phrase changes from a synchronization to the PC Format sync service, then
 * reports how many of each kind were handled. UpdateData casts the three incoming collections and
 * fills a single PCFormatFromEntityParameters object with the risk phrase node, the host direction
 * and the device filter taken from the sync context. It then calls AddPCFormatFromEntities once
 * for each change kind that is not empty, and merges every returned BusinessResult into the out
 * parameter. The static sync SQL context and the caller kind are set before these calls, and the
 * caller kind is set back afterwards.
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
    /// <summary>Service de synchronisation des phrases de risques PC Format</summary>
    public class SyncPCFormatRiskPhraseService : SyncServiceBase, ISyncPCFormatRiskPhraseService
    {
        /// <summary>
        /// The returned counts come from the inputs, not from the PC Format calls, so failures show
        /// up only through businessResult.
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

            // Cast throws InvalidCastException when an element is not a RiskPhrase; this happens
            // here, before any shared state is changed.
            List<RiskPhrase> addedRiskPhrases = new List<RiskPhrase>(addedEntities.Cast<RiskPhrase>());
            List<RiskPhrase> updatedRiskPhrases = new List<RiskPhrase>(updatedEntities.Cast<RiskPhrase>());
            List<RiskPhrase> deletedRiskPhrases = new List<RiskPhrase>();
            // Deleted ids must be boxed int values; duplicates are kept and counted.
            List<int> deletedIds = new List<int>(deletedEntityIds.Cast<int>());
            PCFormatFromEntityParameters pcFormatParameters = new PCFormatFromEntityParameters();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
            // Parameters must hold a DeviceSyncFilter, otherwise this cast throws before the sync
            // context is assigned.
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
            businessResult = new BusinessResult();

            // Set before the PC Format calls so that they run with this static context and the
            // Sync caller kind in effect.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            pcFormatParameters.DeviceSyncFilter = deviceSyncFilter;
            pcFormatParameters.EntityKind = EntityKind.Supply;
            pcFormatParameters.PCFormatNode = PCFormatNode.RiskPhrase;
            pcFormatParameters.SyncDirection = SyncMobilityDirection.Host;
            pcFormatParameters.IsSyncStatusNeeded = true;

            // Deletions go first, then additions, then updates; the same parameters object is
            // reused and only SyncStatus changes between calls.
            if (deletedIds.Any())
            {
                foreach (int id in deletedIds)
                {
                    // Deleted entities arrive as bare ids, so these stubs carry nothing but Id.
                    deletedRiskPhrases.Add(new RiskPhrase() {Id = id});
                }

                pcFormatParameters.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(
                    syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, deletedRiskPhrases));
            }

            if (addedRiskPhrases.Any())
            {
                pcFormatParameters.SyncStatus = SyncStatus.Added;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, addedRiskPhrases));
            }

            if (updatedRiskPhrases.Any())
            {
                pcFormatParameters.SyncStatus = SyncStatus.Updated;
                businessResult.Merge(
                    syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, updatedRiskPhrases));
            }

            // Example: 2 added, 1 updated and deleted ids [4, 4] give counts 2, 1 and 2, whatever
            // the PC Format calls reported.
            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            result.SynchronizedElementsInfos.AddedEntitiesCount = addedRiskPhrases.Count;
            result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedIds.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedRiskPhrases.Count;

            // Set to NotSync every time, not back to whatever value it held on entry.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.NotSync;

            return result;
        }
    }
}
