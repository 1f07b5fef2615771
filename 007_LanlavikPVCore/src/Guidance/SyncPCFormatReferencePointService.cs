/*
 * Moves reference points between the PC format and the mobility side, in both directions, for a
 * device sync. LoadData reads reference points from the PC format toward mobility and yields
 * added, updated and deleted sets. On a full sync it replaces the updated set with a merged view.
 * UpdateData takes the three sets the other way and writes them into the PC format as deleted,
 * added and updated batches, then reports their counts. Both methods first set the shared
 * SyncSqlQueryService.CurrentSyncContext to the incoming context, and they gather every outcome
 * into one BusinessResult.
 */
#region Imports directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Sync;

#endregion Imports directives

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Service for synchronization of data in PC format.
    /// </summary>
    public class SyncPCFormatReferencePointService : SyncPCServiceBase, ISyncPCFormatReferencePointService
    {
        #region Methods

        #region Inherited

        /// <inheritdoc />
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // The helper check runs before any other work, so a null context stops the method
            // before the PC format is read.
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();

            IEnumerable entitiesFromPc;

            // The context parameters are expected to be a DeviceSyncFilter, and any other type
            // makes this cast throw.
            DeviceSyncFilter syncParameterObject = (DeviceSyncFilter)syncContext.Parameters;
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;

            businessResult = new BusinessResult();

            // Publishes this context on the type-level holder before the read, where it stays
            // until a later sync call overwrites it.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Reads reference points keyed by their Guid Id toward mobility and fills the entity
            // list and the added, updated and deleted outputs. The call's own result is merged in
            // rather than returned.
            businessResult.Merge(syncPCFormatService.GetEntitiesFromPCFormat<Lanlavik.PV.Common.Guidance.ReferencePoint, System.Guid>(EntityKind.ReferentialTable, syncParameterObject
                , PCFormatNode.ReferencePoint, ThresholdConcept.ReferencePoint
                , referencePoint => referencePoint.Id
                , SyncMobilityDirection.ToMobility, nameof(Common.Guidance.ReferencePoint.Id)
                , out entitiesFromPc
                , out addedEntities, out updatedEntities, out deletedEntityIds, null));

            //On s'assure que toutes les infos présentes en base de données sur le terminal sont bien présente en base de donnée sur le serveur
            if (syncParameterObject.DeviceSyncKind == DeviceSyncKind.Full)
            {
                // Only on a full device sync, the updated set is passed as a List of
                // ReferencePoint to the merge service, which returns a result carrying a
                // replacement set.
                var deviceView = SyncBellatro360MergeService.MergeReferencePoint(updatedEntities as List<Common.Guidance.ReferencePoint>);
                businessResult.Merge(deviceView);
                // This success check also covers the read's merged result, so a failed read keeps
                // the original updated set as well.
                if (businessResult.IsSuccess)
                {
                    updatedEntities = deviceView.Value;
                }
            }

            // The context is returned unchanged, and the loaded sets travel only through the out
            // parameters.
            return syncContext;
        }

        /// <inheritdoc />
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // All four inputs must be non-null, while empty sets are accepted and simply skip
            // their batch below.
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            var result = new UpdateDataResult();

            // Copies each input into a typed list, and an element of another type makes Cast throw
            // while the list is built.
            var addedReferencePoints = new List<Common.Guidance.ReferencePoint>(addedEntities.Cast<Common.Guidance.ReferencePoint>());
            var updatedReferencePoints = new List<Common.Guidance.ReferencePoint>(updatedEntities.Cast<Common.Guidance.ReferencePoint>());
            var deletedReferencePoints = new List<Common.Guidance.ReferencePoint>();
            // Deleted entries arrive as bare Guid ids rather than as entities.
            var referencePointIdsToDestroy = new List<Guid>(deletedEntityIds.Cast<Guid>());

            var syncPCFormatParameter = new PCFormatFromEntityParameters();

            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();

            var syncParameterObject = (DeviceSyncFilter)syncContext.Parameters;

            businessResult = new BusinessResult();

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            //to bypass internal web app behaviors (domain controller...)
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.WindowsService;

            // One parameter object is shared by all three batches and only SyncStatus changes
            // between them, so each batch must set it before its call.
            syncPCFormatParameter.DeviceSyncFilter = syncParameterObject;
            syncPCFormatParameter.EntityKind = EntityKind.ReferentialTable;
            syncPCFormatParameter.PCFormatNode = PCFormatNode.ReferencePoint;
            syncPCFormatParameter.SyncDirection = SyncMobilityDirection.ToPC;
            syncPCFormatParameter.IsSyncStatusNeeded = true;
            // Deletions are written first, as stub entities that carry only their Id. For example,
            // two ids yield two ReferencePoint objects whose other fields keep their defaults.
            if (referencePointIdsToDestroy.Any())
            {
                foreach (var referencePointId in referencePointIdsToDestroy)
                {
                    deletedReferencePoints.Add(new Common.Guidance.ReferencePoint { Id = referencePointId });
                }
                syncPCFormatParameter.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities<Common.Guidance.ReferencePoint>(
                    syncPCFormatParameter, deletedReferencePoints));
            }

            if (addedReferencePoints.Any())
            {
                syncPCFormatParameter.SyncStatus = SyncStatus.Added;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities<Common.Guidance.ReferencePoint>(syncPCFormatParameter, addedReferencePoints));
            }

            if (updatedReferencePoints.Any())
            {
                syncPCFormatParameter.SyncStatus = SyncStatus.Updated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities<Common.Guidance.ReferencePoint>(syncPCFormatParameter, updatedReferencePoints));
            }

            // The counts reflect the input sizes, not successful writes. For example, 3 ids to
            // delete report DeletedEntitiesCount 3 even if that batch failed.
            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            result.SynchronizedElementsInfos.AddedEntitiesCount = addedReferencePoints.Count;
            result.SynchronizedElementsInfos.DeletedEntitiesCount = referencePointIdsToDestroy.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedReferencePoints.Count;

            // Restores the caller kind that was switched above, just before returning.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Outside;
            return result;
        }

        #endregion Inherited

        #endregion Methods
    }
}
