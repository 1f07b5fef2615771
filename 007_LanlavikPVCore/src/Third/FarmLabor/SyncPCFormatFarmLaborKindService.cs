/*
 * Turns one mobile-to-PC sync batch of farm labor kinds into PC-format records by calling
 * SyncPCFormatService.AddPCFormatFromEntities up to three times, in the order deleted, added,
 * updated. A single parameters object is filled once and shared by all three calls, and only
 * SyncStatus changes between them. The sync context is published to SyncSqlQueryService and the
 * service context is marked as a sync caller while the work runs, then reset to None before the
 * counts are returned.
 */
namespace Lanlavik.PV.Core.Third.FarmLabor;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.FarmLabor;

/// <summary>
/// Services d'accès aux données des types de travaux exploitation
/// </summary>
[DeviceDeltaSync(typeof(FarmLaborKindCollection))]
public class SyncPCFormatFarmLaborKindService : SyncServiceBase, ISyncPCFormatFarmLaborKindService
{
    #region interfaces

    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities,
        IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds,
        out BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(syncContext, "syncContext");
        ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
        ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
        ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

        var updateDataResult = new UpdateDataResult();
        var addedEntitiesCollection = new List<FarmLaborKind>(addedEntities.Cast<FarmLaborKind>());
        var updatedEntitiesCollection = new List<FarmLaborKind>(updatedEntities.Cast<FarmLaborKind>());
        // Deleted entries arrive as bare identifiers and are cast to int here, so each element of
        // deletedEntityIds must be a boxed int for the list to be built.
        var deletedEntityIdsAux = new List<int>(deletedEntityIds.Cast<int>());
        var deletedEntitiesCollection = new FarmLaborKindCollection();
        businessResult = new BusinessResult();
        var pcFormatFromEntityParameters = new PCFormatFromEntityParameters();
        var syncPCFormatService = new SyncPCFormatService();

        SyncSqlQueryService.CurrentSyncContext = syncContext;

        ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

        // The context parameters must hold a DeviceSyncFilter, or this cast throws.
        var deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

        //Pour effectuer le delete maitre sync avant l'update car il faut créer un objet pour delete qu'avec l'id
        #region DeletedEntities

        pcFormatFromEntityParameters.DeviceSyncFilter = deviceSyncFilter;
        pcFormatFromEntityParameters.EntityKind = EntityKind.Master;
        pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.MasterSyncFarmLaborKind;
        pcFormatFromEntityParameters.SyncDirection = SyncMobilityDirection.MobileToPC;
        pcFormatFromEntityParameters.IsSyncStatusNeeded = true;

        if (deletedEntityIdsAux.Any())
        {
            foreach (var deletedEntityId in deletedEntityIdsAux)
            {
                // Only the Id is set on each stub, so the deletion records carry nothing but the
                // identifier.
                deletedEntitiesCollection.Add(new FarmLaborKind() { Id = deletedEntityId });
            }

            pcFormatFromEntityParameters.SyncStatus = SyncStatus.Deleted;

            businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters,
                deletedEntitiesCollection.ToList()));
        }

        #endregion

        #region addedEntities

        // Each later pass runs only while every earlier merged result is still a success. A failed
        // delete pass therefore skips both the added and the updated passes.
        if (addedEntitiesCollection.Any() && businessResult.IsSuccess)
        {
            pcFormatFromEntityParameters.SyncStatus = SyncStatus.Added;

            businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters,
                addedEntitiesCollection));
        }

        #endregion

        #region updatedEntities

        if (updatedEntitiesCollection.Any() && businessResult.IsSuccess)
        {
            pcFormatFromEntityParameters.SyncStatus = SyncStatus.Updated;

            businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters,
                updatedEntitiesCollection));
        }

        #endregion

        // The counts echo the input sizes, not what was written. With 3 deleted ids and a failed
        // delete pass, DeletedEntitiesCount is still 3, and the skipped passes still report their
        // full input counts.
        updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
        updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedEntitiesCollection.Count;
        updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEntityIdsAux.Count;
        updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedEntitiesCollection.Count;

        ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;

        return updateDataResult;
    }
    #endregion
}
