/*
 * Builds PC-format records for equipment kinds, one batch per sync status, in the PowerVision to
 * SyncFoundation direction. UpdateData sends added, updated and deleted kinds, in that order,
 * through a single SyncPCFormatService. It reuses one parameter object and switches its SyncStatus
 * before each call, then reports the counts in an UpdateDataResult. The sync context is published
 * through SyncSqlQueryService.CurrentSyncContext. The service caller kind is set to
 * Synchronization until the method returns.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Service de synchronisation des EquipmentKind de PowerVision vers SyncFoundation
    /// </summary>
    public class SyncPCFormatEquipmentKindService : SyncPCServiceBase, ISyncPCFormatEquipmentKindService
    {

        /// <summary>
        /// Mise à jour des données dans PowerVision après synchronisation vers SyncFoundation.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation</param>
        /// <param name="addedEntities">Liste des <see cref="EquipmentKind"/> ajoutées</param>
        /// <param name="updatedEntities">Liste des <see cref="EquipmentKind"/> modifiées</param>
        /// <param name="deletedEntityIds">Liste des <see cref="EquipmentKind"/> supprimées</param>
        /// <param name="switchedEntityIds">Dictionnaire des ids intervertis entre SyncFoundation et PowerVision</param>
        /// <param name="businessResult"> Paramètre out du résultat métier à retourner s'il est un échec technique ou métier</param>
        /// <returns>Résultat de la mise à jour</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Only the context and the added list are required; updatedEntities and
            // deletedEntityIds may be null, and their batches are then skipped.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");

            UpdateDataResult updateDataResult = new UpdateDataResult();

            // Cast throws if an element is not an EquipmentKind; this copy is also where
            // AddedEntitiesCount is taken from.
            List<EquipmentKind> equipmentKinds = new List<EquipmentKind>(addedEntities.Cast<EquipmentKind>());
            List<EquipmentKind> updatedEquipmentKinds = new List<EquipmentKind>();
            List<EquipmentKind> deletedEquipmentKinds = new List<EquipmentKind>();
            List<int> deletedEquipmentKindIds = new List<int>();

            // One parameter set is shared by the three calls below and only SyncStatus changes
            // between them, so each call must follow its own SyncStatus assignment.
            PCFormatFromEntityParameters getParameters = new PCFormatFromEntityParameters();
            SyncPCFormatService commonService = new SyncPCFormatService();
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

            businessResult = new BusinessResult();
            // Both are ambient settings that other services read, so they are set before any
            // PC-format record is built.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

            getParameters.DeviceSyncFilter = deviceSyncFilter;
            getParameters.EntityKind = EntityKind.EquipmentKind;
            getParameters.PCFormatNode = PCFormatNode.Equipment;
            getParameters.SyncDirection = SyncMobilityDirection.PowerVisionToSyncFoundation;
            getParameters.IsSyncStatusNeeded = true;

            // The added batch does not depend on an earlier result, since businessResult is still
            // fresh here; the updated and deleted batches each require success so far.
            if (equipmentKinds.Any())
            {
                getParameters.SyncStatus = SyncStatus.Added;
                businessResult.Merge(commonService.AddPCFormatFromEntities(getParameters, equipmentKinds));
            }

            if (updatedEntities != null)
            {
                // The updated list is filled before the success test, so UpdatedEntitiesCount
                // reports every received kind even when the updated batch is skipped after a
                // failure.
                updatedEquipmentKinds.AddRange(updatedEntities.Cast<EquipmentKind>());

                if (businessResult.IsSuccess && updatedEquipmentKinds.Any())
                {
                    getParameters.SyncStatus = SyncStatus.Updated;
                    businessResult.Merge(commonService.AddPCFormatFromEntities(getParameters, updatedEquipmentKinds));
                }
            }

            if (deletedEntityIds != null)
            {
                if (businessResult.IsSuccess)
                {
                    // Ids are collected only after a success, so DeletedEntitiesCount stays 0 when
                    // an earlier batch failed; each id must unbox as int or the cast throws.
                    deletedEquipmentKindIds.AddRange(deletedEntityIds.Cast<int>());

                    if (deletedEquipmentKindIds.Any())
                    {
                        foreach (int deletedEquipmentKindId in deletedEquipmentKindIds)
                        {
                            // A deleted kind is known only by its id here, so a stub carrying just
                            // Id is what the PC-format builder receives.
                            deletedEquipmentKinds.Add(new EquipmentKind { Id = deletedEquipmentKindId });
                        }

                        getParameters.SyncStatus = SyncStatus.Deleted;
                        businessResult.Merge(commonService.AddPCFormatFromEntities(getParameters, deletedEquipmentKinds));
                    }
                }
            }

            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = equipmentKinds.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEquipmentKindIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedEquipmentKinds.Count;

            // The caller kind goes back to Event before returning, whatever businessResult holds,
            // and the counts above are likewise filled regardless of success.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Event;

            return updateDataResult;
        }
    }
}
