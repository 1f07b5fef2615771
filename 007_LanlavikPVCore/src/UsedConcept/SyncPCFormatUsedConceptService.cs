/*
 * Handles the device-to-server step of used-concept sync by creating PC-format records for the
 * crop lists, harvests, supplies and operations carried by the first added UsedConcept. Each
 * non-empty collection is passed to SyncPCFormatService.AddPCFormatFromEntities with the same
 * settings except the target PCFormatNode, and its size is added to AddedEntitiesCount. Before any
 * work it stores the sync context in the static SyncSqlQueryService.CurrentSyncContext and marks
 * ServiceContextPV.Current.CallerKind as a device sync job, and it sets CallerKind back to None
 * before returning. Updated entities, deleted ids and switched ids are not read.
 */
namespace Lanlavik.PV.Core.UsedConcept
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Linq;

    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Harvest;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Operation;
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.UsedConcept;
    using Lanlavik.PV.Common.UserDirectory;
    using Lanlavik.PV.Core.Mobility;
    using Lanlavik.PV.Sync;

    using Right = Lanlavik.PV.Common.Right.Right;

    /// <summary>
    /// Service sync PCFormat des concepts utilisés
    /// </summary>
    public class SyncPCFormatUsedConceptService : SyncServiceBase, ISyncPCFormatUsedConceptService
    {
        /// <inheritdoc/>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Only syncContext and addedEntities are checked; the other collections are never used
            // here.
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));

            UpdateDataResult updateDataResult = new UpdateDataResult();
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();

            // Cast throws if any added item is not a UsedConcept; only the element at index 0 is
            // read below.
            List<UsedConcept> addedUsedConceptEntities = new List<UsedConcept>(addedEntities.Cast<UsedConcept>());

            businessResult = new BusinessResult();
            // Stored statically so the sync queries run by the calls below see this context; it
            // must be set before them.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Marks every call below as coming from a device sync job; reset to None at the end of
            // the method.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.SyncJobFromDevice;


            // Vérifier s'il y a de nouveaux concepts
            // Les concepts utilisés envoyés sont indépendants des filtres
            if (addedUsedConceptEntities.Any())
            {
                SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
                // Direct cast: throws if the parameters are not a DeviceSyncFilter.
                DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;


                // On crée les assolements qui ne l'étaient pas
                if (addedUsedConceptEntities[0].Crops != null && addedUsedConceptEntities[0].Crops.Any())
                {
                    // All four blocks use entity kind UsedConcept, client-to-server direction and
                    // NewServerID status without status tracking; only PCFormatNode differs.
                    PCFormatFromEntityParameters pcFormatFromEntityParameters = new PCFormatFromEntityParameters
                    {
                        DeviceSyncFilter = deviceSyncFilter,
                        EntityKind = EntityKind.UsedConcept,
                        PCFormatNode = PCFormatNode.CropList,
                        SyncDirection = SyncMobilityDirection.ClientToServer,
                        IsSyncStatusNeeded = false,
                        SyncStatus = SyncStatus.NewServerID,
                    };

                    businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, addedUsedConceptEntities[0].Crops));
                    // Counts the whole collection regardless of violations merged above; for
                    // example 3 crop lists and 2 harvests give AddedEntitiesCount 5.
                    updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount += addedUsedConceptEntities[0].Crops.Count;
                }

                // On crée les cultures qui ne l'étaient pas
                if (addedUsedConceptEntities[0].Harvests != null && addedUsedConceptEntities[0].Harvests.Any())
                {
                    PCFormatFromEntityParameters pcFormatFromEntityParameters = new PCFormatFromEntityParameters
                    {
                        DeviceSyncFilter = deviceSyncFilter,
                        EntityKind = EntityKind.UsedConcept,
                        PCFormatNode = PCFormatNode.Harvest,
                        SyncDirection = SyncMobilityDirection.ClientToServer,
                        IsSyncStatusNeeded = false,
                        SyncStatus = SyncStatus.NewServerID,
                    };

                    // Harvests go to the Harvest node; counted the same way as crop lists.
                    businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, addedUsedConceptEntities[0].Harvests));
                    updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount += addedUsedConceptEntities[0].Harvests.Count;
                }

                // On crée les intrants qui ne l'étaient pas
                if (addedUsedConceptEntities[0].Supplies != null && addedUsedConceptEntities[0].Supplies.Any())
                {
                    PCFormatFromEntityParameters pcFormatFromEntityParameters = new PCFormatFromEntityParameters
                    {
                        DeviceSyncFilter = deviceSyncFilter,
                        EntityKind = EntityKind.UsedConcept,
                        PCFormatNode = PCFormatNode.SupplyList,
                        SyncDirection = SyncMobilityDirection.ClientToServer,
                        IsSyncStatusNeeded = false,
                        SyncStatus = SyncStatus.NewServerID,
                    };

                    // Supplies go to the SupplyList node.
                    businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, addedUsedConceptEntities[0].Supplies));
                    updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount += addedUsedConceptEntities[0].Supplies.Count;
                }

                // On crée les interventions qui ne l'étaient pas
                if (addedUsedConceptEntities[0].Operations != null && addedUsedConceptEntities[0].Operations.Any())
                {
                    PCFormatFromEntityParameters pcFormatFromEntityParameters = new PCFormatFromEntityParameters
                    {
                        DeviceSyncFilter = deviceSyncFilter,
                        EntityKind = EntityKind.UsedConcept,
                        PCFormatNode = PCFormatNode.OperationList,
                        SyncDirection = SyncMobilityDirection.ClientToServer,
                        IsSyncStatusNeeded = false,
                        SyncStatus = SyncStatus.NewServerID,
                    };

                    // Operations go to the OperationList node.
                    businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, addedUsedConceptEntities[0].Operations));
                    updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount += addedUsedConceptEntities[0].Operations.Count;
                }
            }

            // Runs on every return path of the method, including when no entity was added.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;

            // Violations travel back through the out businessResult; updateDataResult carries only
            // the counts.
            return updateDataResult;
        }
    }
}
