/*
 * Turns a synchronization batch of ActionStatus entities into PC-format records for heavy-client
 * mobility terminals, then reports how many entities were handled. UpdateData publishes the sync
 * context, marks the service context as a mobility client, and fills a single parameter object. It
 * then passes deletions, additions and updates in that order to SyncPCFormatService, changing only
 * SyncStatus between calls. Each call's result is merged into businessResult, and the caller kind
 * is set back to Unspecified before returning.
 */
#region Types importées

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

#endregion

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Formate les ActionStatus pour les MC client lourd
    /// </summary>
    public class SyncPCFormatActionStatusService : SyncServiceBase, ISyncPCFormatActionStatusService
    {
        #region Méthodes publiques

        /// <summary>
        /// Tritraitement des données de synchronisation avant mise à jour des données propres aux terminaux
        /// </summary>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Only syncContext and addedEntities are required; null deleted or updated collections
            // are simply skipped.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");

            UpdateDataResult updateDataResult = new UpdateDataResult();
            List<ActionStatus> addedActionStatus = new List<ActionStatus>(addedEntities.Cast<ActionStatus>());
            List<ActionStatus> updatedActionStatus = new List<ActionStatus>();
            List<ActionStatus> deletedActionStatus = new List<ActionStatus>();
            List<int> deletedEntityIdsList = new List<int>();
            PCFormatFromEntityParameters pcFormatParams = new PCFormatFromEntityParameters();
            SyncPCFormatService pcFormatService = new SyncPCFormatService();
            // The sync parameters must be a DeviceSyncFilter, otherwise this cast throws
            // InvalidCastException.
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)(syncContext.Parameters);
            ServiceContextPV serviceContext = ServiceContextPV.Current;

            businessResult = new BusinessResult();

            // Stored in a static property, so that SQL queries issued while formatting run against
            // this sync context.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Set here and reset after all three formatting passes.
            serviceContext.CallerKind = ServiceCallerKind.MobilityClient;

            // This parameter object is shared by all three passes; only SyncStatus changes between
            // them.
            pcFormatParams.DeviceSyncFilter = deviceSyncFilter;
            pcFormatParams.EntityKind = EntityKind.ActionStatus;
            pcFormatParams.PCFormatNode = PCFormatNode.ActionStatus;
            pcFormatParams.SyncDirection = SyncMobilityDirection.Create;
            pcFormatParams.IsSyncStatusNeeded = true;

            if (deletedEntityIds != null)
            {
                if (businessResult.IsSuccess)
                {
                    deletedEntityIdsList.AddRange(deletedEntityIds.Cast<int>());

                    if (deletedEntityIdsList.Any())
                    {
                        // Deletions arrive as bare ids, so each id becomes a stub entity that
                        // carries only its Id. For example, ids 4 and 9 give two stubs.
                        foreach (int Id in deletedEntityIdsList)
                        {
                            deletedActionStatus.Add(new ActionStatus { Id = Id });
                        }

                        pcFormatParams.SyncStatus = SyncStatus.Deleted;
                        businessResult.Merge(pcFormatService.AddPCFormatFromEntities<ActionStatus>(pcFormatParams, deletedActionStatus));
                    }
                }
            }

            // Traitement des données ajoutées
            if (addedActionStatus.Any()) // il faut traiter dans l'ordre attendu
            {
                // Additions are formatted whether or not the deletion pass succeeded.
                pcFormatParams.SyncStatus = SyncStatus.Added;
                businessResult.Merge(pcFormatService.AddPCFormatFromEntities<ActionStatus>(pcFormatParams, addedActionStatus));
            }

            // Traitement des mises à jour
            if (updatedEntities != null)
            {
                // Updates are formatted only if every earlier merge left the result successful.
                // Otherwise updatedActionStatus stays empty and the reported update count is 0.
                if (businessResult.IsSuccess)
                {
                    updatedActionStatus.AddRange(updatedEntities.Cast<ActionStatus>());

                    if (updatedActionStatus.Any())
                    {
                        pcFormatParams.SyncStatus = SyncStatus.Updated;
                        businessResult.Merge(pcFormatService.AddPCFormatFromEntities<ActionStatus>(pcFormatParams, updatedActionStatus));
                    }
                }
            }

            // Informations de synchronisation
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // These counts come from the input collections, not from formatting success. For
            // example, 3 added and 2 deleted ids report 3 and 2 even if formatting failed.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedActionStatus.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEntityIdsList.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedActionStatus.Count;

            // Resets the caller kind so that later calls on the same service context are not
            // treated as coming from the mobility client.
            serviceContext.CallerKind = ServiceCallerKind.Unspecified;

            return updateDataResult;
        }

        #endregion
    }
}
