/*
 * Records surface kind changes received from a mobile device as PC-format sync entries aimed at
 * the device, then reports how many entities were handled. UpdateData casts each change set to
 * SurfaceKind and hands each batch to SyncPCFormatService with a shared parameter object, tagging
 * it Deleted, Added or Updated in that order. While it runs, the sync context and the caller kind
 * are set on ambient holders, and the caller kind is set back to UserGui before the method
 * returns. LoadData is not supported.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Implémentation de <see cref="ISyncPCFormatSurfaceKindService"/>.
    /// </summary>
    public class SyncPCFormatSurfaceKindService : SyncServiceBase, ISyncPCFormatSurfaceKindService
    {
        #region Methods
        /// <summary>
        /// Non utilisé lors de la synchronisation multiplatforme.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation.</param>
        public override PV.Common.Sync.SyncContext LoadData(PV.Common.Sync.SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out Data.BusinessResult businessResult)
        {
            // Only the update path is offered, so loading data through this service always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Enregistre en base de données et dans les tables de synchronisation les changements effectués sur un appareil nomade.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation.</param>
        /// <param name="addedEntities">Nouvelles entités venant de l'appareil nomade.</param>
        /// <param name="updatedEntities">Entités modifiées venant de l'appareil nomade.</param>
        /// <param name="deletedEntityIds">Identifiants des entités supprimées sur l'appareil nomade.</param>
        /// <param name="switchedEntityIds">Dictionnaire Identifiant temporaire de l'entité => Identifiant définitif sur le serveur (null si non changé).</param>
        /// <param name="businessResult">Retour sur l'application.</param>
        public override UpdateDataResult UpdateData(PV.Common.Sync.SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");

            UpdateDataResult result = new UpdateDataResult();
            // The cast throws InvalidCastException if any added entity is not a SurfaceKind.
            List<SurfaceKind> syncedAddedList = new List<SurfaceKind>(addedEntities.Cast<SurfaceKind>());
            List<SurfaceKind> syncedUpdatedList = new List<SurfaceKind>();
            List<SurfaceKind> deletedList = new List<SurfaceKind>();
            List<Guid> deletedIdList = new List<Guid>();
            // One parameter object serves all three batches. Only SyncStatus changes between
            // calls, so it has to be set just before each call.
            PCFormatFromEntityParameters conversionParameters = new PCFormatFromEntityParameters();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
            businessResult = new Data.BusinessResult();

            // These ambient values are set before any batch so they are in place during the
            // conversions.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.DeviceSync;

            conversionParameters.DeviceSyncFilter = deviceSyncFilter;
            conversionParameters.EntityKind = EntityKind.PVSurfaceKind;
            conversionParameters.PCFormatNode = PCFormatNode.SyncList;
            conversionParameters.SyncDirection = SyncMobilityDirection.ToDevice;
            conversionParameters.IsSyncStatusNeeded = true;
            
            //Suppressions
            if ((deletedEntityIds != null) && businessResult.IsSuccess)
            {
                deletedIdList.AddRange(deletedEntityIds.Cast<Guid>());
                if (deletedIdList.Any())
                {
                    foreach (Guid deletedId in deletedIdList)
                    {
                        // Deleted entities are sent as stubs that hold only the Id.
                        deletedList.Add(new SurfaceKind() { Id = deletedId });
                    }

                    conversionParameters.SyncStatus = SyncStatus.Deleted;
                    businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(conversionParameters, deletedList));
                }
            }

            //Ajouts
            if (syncedAddedList.Any())
            {
                conversionParameters.SyncStatus = SyncStatus.Added;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(conversionParameters, syncedAddedList));
            }

            //Modifications
            if ((updatedEntities != null) && businessResult.IsSuccess)
            {
                // The cast throws InvalidCastException if any updated entity is not a SurfaceKind.
                syncedUpdatedList.AddRange(updatedEntities.Cast<SurfaceKind>());
                if (syncedUpdatedList.Any())
                {
                    conversionParameters.SyncStatus = SyncStatus.Updated;
                    businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(conversionParameters, syncedUpdatedList));
                }
            }

            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // The counts come from the input lists whether or not their conversion succeeded, and
            // updates skipped after an error count as zero.
            result.SynchronizedElementsInfos.AddedEntitiesCount = syncedAddedList.Count;
            result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedIdList.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = syncedUpdatedList.Count;

            // The caller kind is restored for later calls made on the same service context.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.UserGui;

            return result;
        }
        #endregion
    }
}
