/*
 * Turns the units a sync reports as deleted, added and updated into PC-format entries for the
 * mobility side, one batch per kind of change, and reports how many of each were received. Every
 * batch goes to one SyncPCFormatService with the same parameter object, whose sync status is
 * switched before each call. The sync context is stored in shared static state, and the caller
 * kind is set to simple sync for the run, then set back to undefined at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using Lanlavik.ServiceModel;

using Lanlavik.PV.Sync;
using Lanlavik.PV.Common;
using Lanlavik.Data;

using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;

using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// Service de synchronisation des Unité,
    /// base-à-base et PC-Format base
    /// </summary>
    public class SyncPCFormatUnitService : SyncServiceBase,
        ISyncPCFormatUnitService
    {
        #region Méthodes implémentées de SyncServiceBase

        /// <summary>
        /// Méthode appelée par la méthode officielle UpdateData héritée de ISyncService
        /// </summary>
        public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities,
            System.Collections.IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out Data.BusinessResult businessResult)
        {
            // Vérification des paramètres
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            // These collections must not be null, but they may be empty.
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateDataResult = new UpdateDataResult();
            UnitCollection addedItems = new UnitCollection(addedEntities.Cast<Lanlavik.PV.Common.List.Unit.Unit>().ToList());
            UnitCollection updatedItems = new UnitCollection(updatedEntities.Cast<Lanlavik.PV.Common.List.Unit.Unit>().ToList());
            UnitCollection deletedItems = new UnitCollection();
            // Deleted entities arrive as bare ids, which must be Guid values or the cast throws;
            // each one is wrapped below in a Unit that carries only that id.
            List<Guid> deletedItemIds = deletedEntityIds.Cast<Guid>().ToList();
            PCFormatFromEntityParameters pcFormatFromEntityParameters = new PCFormatFromEntityParameters();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();

            businessResult = new Data.BusinessResult();

            // on place le context dans l'objet static, pour l'accès aux tables de synchro
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.SimpleSync;

            // The context parameters are cast directly, so they must be a DeviceSyncFilter or an
            // InvalidCastException is thrown.
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
            pcFormatFromEntityParameters.DeviceSyncFilter = deviceSyncFilter;
            pcFormatFromEntityParameters.EntityKind = EntityKind.BaseTable;
            pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.Unit;
            pcFormatFromEntityParameters.SyncDirection = SyncMobilityDirection.CleverToMobility;
            pcFormatFromEntityParameters.IsSyncStatusNeeded = true;

            // 1 - Deleted
            if (deletedItemIds.Any())
            {
                foreach (Guid id in deletedItemIds)
                {
                    deletedItems.Add(new Lanlavik.PV.Common.List.Unit.Unit { Id = id });
                }

                // Deletions always go first, and their errors are merged into businessResult
                // before the added batch checks IsSuccess.
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.TobeDeleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, deletedItems));
            }


            // 2 - Added
            if (addedItems.Any() && businessResult.IsSuccess)
            {
                // The added and updated batches run only while no earlier batch has failed. If the
                // deletions fail, both are skipped.
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.TobeAdded;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, addedItems));
            }


            // 3 - Updated
            if (updatedItems.Any() && businessResult.IsSuccess)
            {
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.TobeUpdated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, updatedItems));
            }

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Undefined;


            // Création des informations retournées
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // The counts show what was received, not what was written. If the deletion batch
            // fails, the added and updated counts are still filled in. Errors reach the caller
            // only through the businessResult out parameter.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedItems.Count();
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedItemIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedItems.Count();
            return updateDataResult;
        }

        #endregion

    }
}
