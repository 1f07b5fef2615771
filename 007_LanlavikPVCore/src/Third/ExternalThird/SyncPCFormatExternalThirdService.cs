/*
 * Turns external thirds that a hand-held device added, edited or deleted into PC-format sync rows
 * for the desktop side. UpdateData maps each incoming ExternalThird into a FarmLabor and sorts it
 * into groups, each written to its own PC-format node: work providers to
 * PV_MOBILITY_STRUCTURE_FARMLABOR001, laboratories to PV_MOBILITY_STRUCTURE_LACLAB001, and every
 * third to PV_MOBILITY_STRUCTURE_TIERCL001. Deletions are written first, then DeleteFromUpdate
 * removes edited thirds from groups they no longer belong to, then adds, then edits. One
 * PCFormatFromEntityParameters object and one SyncPCFormatService are shared by all helpers, and
 * every call's outcome is merged into one BusinessResult.
 */
namespace Lanlavik.PV.Core.Third.ExternalThird
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Common.Third.ExternalThird;
    using Lanlavik.PV.Common.Third.FarmLabor;
    using Lanlavik.PV.Core.Mobility;
    using Lanlavik.PV.Core.Third.ExternalThird;
    using Lanlavik.PV.Sync;
    using Lanlavik.Data;

    /// <summary>
    /// PCFormat synchronisation Service for external third
    /// </summary>
    public class SyncPCFormatExternalThirdService : SyncServiceBase, ISyncPCFormatExternalThirdService
    {
        /// <summary>
        /// Update external third data in batch
        /// </summary>
        /// <param name="syncContext"> Object that represents synchronization context </param>
        /// <param name="addedEntities"> External thirds added edited on desktop computer side </param>
        /// <param name="updatedEntities"> External thirds updated edited on desktop computer side </param>
        /// <param name="deletedEntityIds"> External thirds deleted edited on desktop computer side </param>
        /// <param name="switchedEntityIds"> Correspondence between the external third id on the hand held side and the external third id on the desktop side </param>
        /// <param name="businessResult"> Object dealing with functional, functionally recoverable and technical errors </param>
        /// <returns> Result of external thirds data update </returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // These checks run before any shared context below is set; switchedEntityIds is not
            // checked.
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            var updateDataResult = new UpdateDataResult();
            // Added and updated items must be ExternalThird instances; LINQ Cast throws an
            // InvalidCastException for any other element type once enumerated.
            var entityAdds = new ExternalThirdCollection(addedEntities.Cast<ExternalThird>());
            var entityEdits = new ExternalThirdCollection(updatedEntities.Cast<ExternalThird>());
            // One bucket per PC-format node and per Add or Edit status. A third can sit in several
            // buckets at once, because the same FarmLabor instance is added to each matching
            // bucket.
            var workProviderAdds = new FarmLaborCollection();
            var labAdds = new FarmLaborCollection();
            var thirdAdds = new FarmLaborCollection();
            var workProviderUpdates = new FarmLaborCollection();
            var labUpdates = new FarmLaborCollection();
            var thirdUpdates = new FarmLaborCollection();
            var deletedFarmLabors = new FarmLaborCollection();
            // Deleted ids are materialised once so the list can be tested, looped and counted for
            // the result without enumerating the source again; each element must be a Guid.
            var deletedEntityIdList = deletedEntityIds.Cast<Guid>().ToList();
            // This single parameter object is changed before every AddPCFormatFromEntities call
            // below, so each call must set the node and status it needs rather than rely on what
            // an earlier call left behind.
            var pcFormatFromEntityParameters = new PCFormatFromEntityParameters();
            var syncPCFormatService = new SyncPCFormatService();
            businessResult = new BusinessResult();

            // Stores the sync context on SyncSqlQueryService and marks the caller as Service
            // before any PC-format row is produced; the caller kind is set back to Normal near the
            // end.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = Lanlavik.PV.Common.ServiceCallerKind.Service;

            // A direct cast: Parameters holding anything other than a DeviceSyncFilter or null
            // throws an InvalidCastException here.
            var deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
            pcFormatFromEntityParameters.DeviceSyncFilter = deviceSyncFilter;
            pcFormatFromEntityParameters.EntityKind = EntityKind.Third;
            pcFormatFromEntityParameters.SyncDirection = SyncMobilityDirection.HandHeldToDesktop;
            // These four settings stay the same for every call in this method; only the node and
            // the status vary.
            pcFormatFromEntityParameters.IsSyncStatusNeeded = true;

            // Deletions are written first and, unlike adds and edits, are not gated on
            // businessResult.IsSuccess.
            if (deletedEntityIdList.Any())
            {
                foreach (var thirdId in deletedEntityIdList)
                {
                    // A deleted third is carried as a FarmLabor holding nothing but its Id.
                    deletedFarmLabors.Add(new FarmLabor { Id = thirdId });
                }

                // The same list is written as Delete to all three nodes, whatever groups the third
                // was in; for 2 ids this makes three calls of 2 entries each.
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Delete;
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_FARMLABOR001;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, deletedFarmLabors));
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_LACLAB001;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, deletedFarmLabors));
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_TIERCL001;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, deletedFarmLabors));
            }

            // Runs before adds and edits, so the rows removing an edited third from a group it
            // left precede that third's Edit rows.
            if (entityEdits.Any())
            {
                DeleteFromUpdate(businessResult, entityEdits, pcFormatFromEntityParameters, syncPCFormatService);
            }

            // Ajouter un tiers HH en l'ajoutant aux champs
            foreach (ExternalThird entityAdd in entityAdds)
            {
                // Copies only the Id, name, visibility and the eight ThirdKind flags; a null
                // ThirdDescription, Description or ThirdKind on the input throws a
                // NullReferenceException here.
                var externalThird = new FarmLabor();
                externalThird.Id = entityAdd.Id;
                externalThird.ThirdDescription = new ThirdDescription();
                externalThird.ThirdDescription.Name = entityAdd.ThirdDescription.Name;
                externalThird.Description = new FarmLaborDescription { IsVisible = entityAdd.Description.IsVisible };
                externalThird.ThirdDescription.ThirdKind = new ThirdKind();
                externalThird.ThirdDescription.ThirdKind.IsClient = entityAdd.ThirdDescription.ThirdKind.IsClient;
                externalThird.ThirdDescription.ThirdKind.IsEffluentProducerReceiver = entityAdd.ThirdDescription.ThirdKind.IsEffluentProducerReceiver;
                externalThird.ThirdDescription.ThirdKind.IsEquipmentSupplier = entityAdd.ThirdDescription.ThirdKind.IsEquipmentSupplier;
                externalThird.ThirdDescription.ThirdKind.IsLaboratory = entityAdd.ThirdDescription.ThirdKind.IsLaboratory;
                externalThird.ThirdDescription.ThirdKind.IsOwner = entityAdd.ThirdDescription.ThirdKind.IsOwner;
                externalThird.ThirdDescription.ThirdKind.IsServiceProvider = entityAdd.ThirdDescription.ThirdKind.IsServiceProvider;
                externalThird.ThirdDescription.ThirdKind.IsSupplier = entityAdd.ThirdDescription.ThirdKind.IsSupplier;
                externalThird.ThirdDescription.ThirdKind.IsWorkProvider = entityAdd.ThirdDescription.ThirdKind.IsWorkProvider;
                // A work provider's first name is folded into the name, since FarmLabor's
                // ThirdDescription gets no FirstName here.
                if (entityAdd.ThirdDescription.ThirdKind.IsWorkProvider)
                {
                    if (!String.IsNullOrEmpty(entityAdd.ThirdDescription.FirstName))
                    {
                        // Example: Name "Martin" and FirstName "Paul" give "Martin Paul"; an empty
                        // or null first name leaves the name as is. The same instance also goes
                        // into thirdAdds, so the combined name reaches the TIERCL001 node too.
                        externalThird.ThirdDescription.Name = String.Format(CultureInfo.InvariantCulture, "{0} {1}", externalThird.ThirdDescription.Name, entityAdd.ThirdDescription.FirstName);
                    }

                    workProviderAdds.Add(externalThird);
                }

                // A third flagged both work provider and laboratory lands in both buckets.
                if (entityAdd.ThirdDescription.ThirdKind.IsLaboratory)
                {
                    labAdds.Add(externalThird);
                }

                // Every added third goes to the general third bucket, whatever its kind flags.
                thirdAdds.Add(externalThird);
            }

            // Called even when nothing was added; the helper skips empty buckets.
            AddExternalThirds(businessResult, workProviderAdds, labAdds, thirdAdds, pcFormatFromEntityParameters, syncPCFormatService);

            // Editer les tiers HH en les editant dans les champs
            foreach (ExternalThird entityEdit in entityEdits)
            {
                // Same mapping as for adds but feeding the Edit buckets; both loops must be kept
                // in step when a copied field changes.
                var externalThird = new FarmLabor();
                externalThird.Id = entityEdit.Id;
                externalThird.ThirdDescription = new ThirdDescription();
                externalThird.ThirdDescription.Name = entityEdit.ThirdDescription.Name;
                externalThird.Description = new FarmLaborDescription { IsVisible = entityEdit.Description.IsVisible };
                externalThird.ThirdDescription.ThirdKind = new ThirdKind();
                externalThird.ThirdDescription.ThirdKind.IsClient = entityEdit.ThirdDescription.ThirdKind.IsClient;
                externalThird.ThirdDescription.ThirdKind.IsEffluentProducerReceiver = entityEdit.ThirdDescription.ThirdKind.IsEffluentProducerReceiver;
                externalThird.ThirdDescription.ThirdKind.IsEquipmentSupplier = entityEdit.ThirdDescription.ThirdKind.IsEquipmentSupplier;
                externalThird.ThirdDescription.ThirdKind.IsLaboratory = entityEdit.ThirdDescription.ThirdKind.IsLaboratory;
                externalThird.ThirdDescription.ThirdKind.IsOwner = entityEdit.ThirdDescription.ThirdKind.IsOwner;
                externalThird.ThirdDescription.ThirdKind.IsServiceProvider = entityEdit.ThirdDescription.ThirdKind.IsServiceProvider;
                externalThird.ThirdDescription.ThirdKind.IsSupplier = entityEdit.ThirdDescription.ThirdKind.IsSupplier;
                externalThird.ThirdDescription.ThirdKind.IsWorkProvider = entityEdit.ThirdDescription.ThirdKind.IsWorkProvider;
                if (entityEdit.ThirdDescription.ThirdKind.IsWorkProvider)
                {
                    if (!String.IsNullOrEmpty(entityEdit.ThirdDescription.FirstName))
                    {
                        // Same naming rule as for adds: "Martin" with first name "Paul" becomes
                        // "Martin Paul", also in the general third bucket.
                        externalThird.ThirdDescription.Name = String.Format(CultureInfo.InvariantCulture, "{0} {1}", externalThird.ThirdDescription.Name, entityEdit.ThirdDescription.FirstName);
                    }

                    workProviderUpdates.Add(externalThird);
                }

                if (entityEdit.ThirdDescription.ThirdKind.IsLaboratory)
                {
                    labUpdates.Add(externalThird);
                }

                // Every edited third stays in the general third bucket, which is why
                // DeleteFromUpdate never deletes from TIERCL001.
                thirdUpdates.Add(externalThird);
            }

            // Edit rows are written after Add rows and are skipped group by group once any earlier
            // merge has left businessResult unsuccessful.
            UpdateExternalThirds(businessResult, workProviderUpdates, labUpdates, thirdUpdates, pcFormatFromEntityParameters, syncPCFormatService);

            // Restores the caller kind set to Service at the start.
            ServiceContextPV.Current.CallerKind = Lanlavik.PV.Common.ServiceCallerKind.Normal;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts come from the input sizes, not from rows actually written, so they stay the
            // same when businessResult reports a failure or a group was skipped.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = entityAdds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = entityEdits.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEntityIdList.Count;
            return updateDataResult;
        }

        /// <summary>
        /// Add external thirds to group.
        /// </summary>
        /// <param name="businessResult"> Object dealing with functional, functionally recoverable and technical errors </param>
        /// <param name="addedWorkProviders"> Workers added </param>
        /// <param name="addedLaboratories"> Laboratories added </param>
        /// <param name="addedThirds"> Thirds added </param>
        /// <param name="pcFormatFromEntityParameters"> Parameters used to generate rows in pc format for entities </param>
        /// <param name="syncPCFormatService"> Service used to sync pc format </param>
        private static void AddExternalThirds(
            BusinessResult businessResult,
            FarmLaborCollection addedWorkProviders,
            FarmLaborCollection addedLaboratories,
            FarmLaborCollection addedThirds,
            PCFormatFromEntityParameters pcFormatFromEntityParameters,
            SyncPCFormatService syncPCFormatService)
        {
            // A group is sent only when it has entries and every merge so far succeeded; once one
            // fails, later groups are skipped. Order is work providers, laboratories, then all
            // thirds.
            if (addedWorkProviders.Any() && businessResult.IsSuccess)
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_FARMLABOR001;
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Add;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, addedWorkProviders));
            }

            // SyncStatus is set again in each branch because the previous branch may have been
            // skipped, leaving the status from an earlier Delete call.
            if (addedLaboratories.Any() && businessResult.IsSuccess)
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_LACLAB001;
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Add;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, addedLaboratories));
            }

            // Holds every added third, so this group is non-empty whenever anything was added,
            // though it still needs earlier merges to have succeeded.
            if (addedThirds.Any() && businessResult.IsSuccess)
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_TIERCL001;
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Add;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, addedThirds));
            }
        }

        /// <summary>
        /// Update external thirds to group.
        /// </summary>
        /// <param name="businessResult"> Object dealing with functional, functionally recoverable and technical errors </param>
        /// <param name="updatedWorkProviders"> Workers updated </param>
        /// <param name="updatedLaboratories"> Laboratories updated </param>
        /// <param name="updatedThirds"> Thirds updated </param>
        /// <param name="pcFormatFromEntityParameters"> Parameters used to generate rows in pc format for entities </param>
        /// <param name="syncPCFormatService"> Service used to sync pc format </param>
        private static void UpdateExternalThirds(
            BusinessResult businessResult,
            FarmLaborCollection updatedWorkProviders,
            FarmLaborCollection updatedLaboratories,
            FarmLaborCollection updatedThirds,
            PCFormatFromEntityParameters pcFormatFromEntityParameters,
            SyncPCFormatService syncPCFormatService)
        {
            // Mirrors AddExternalThirds with SyncStatus.Edit: a group is sent only when non-empty
            // and while businessResult is still successful.
            if (updatedWorkProviders.Any() && businessResult.IsSuccess)
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_FARMLABOR001;
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Edit;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, updatedWorkProviders));
            }

            if (updatedLaboratories.Any() && businessResult.IsSuccess)
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_LACLAB001;
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Edit;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, updatedLaboratories));
            }

            // Holds every edited third, including those also sent to the work-provider or
            // laboratory node.
            if (updatedThirds.Any() && businessResult.IsSuccess)
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_TIERCL001;
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Edit;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, updatedThirds));
            }
        }

        /// <summary>
        /// When a third is changed from workprovider/laboratory to his "opposite" or no worker anymore, he should be deleted in the original group.
        /// </summary>
        /// <param name="businessResult"> Object dealing with functional, functionally recoverable and technical errors </param>
        /// <param name="updatedExternalThirds"> Thirds updated </param>
        /// <param name="pcFormatFromEntityParameters"> Parameters used to generate rows in pc format for entities </param>
        /// <param name="syncPCFormatService"> Service used to sync pc format </param>
        private static void DeleteFromUpdate(
            BusinessResult businessResult,
            ExternalThirdCollection updatedExternalThirds,
            PCFormatFromEntityParameters pcFormatFromEntityParameters,
            SyncPCFormatService syncPCFormatService)
        {
            // An edited third that is not a work provider gets a Delete row in the work-provider
            // node, whether or not it was one before. Example: of edits A (work provider) and B
            // (laboratory only), only B is deleted here.
            var deleteFromUpdates = updatedExternalThirds.Where(third => !third.ThirdDescription.ThirdKind.IsWorkProvider).Select(third => new FarmLabor { Id = third.Id }).ToList();
            if (deleteFromUpdates.Any())
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_FARMLABOR001;
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Delete;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, deleteFromUpdates));
            }

            // Same rule for laboratories: in the example, A is deleted from the laboratory node
            // and B is kept. Neither branch checks businessResult.IsSuccess, and no delete is
            // written to the general third node.
            deleteFromUpdates = updatedExternalThirds.Where(third => !third.ThirdDescription.ThirdKind.IsLaboratory).Select(third => new FarmLabor { Id = third.Id }).ToList();
            if (deleteFromUpdates.Any())
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.PV_MOBILITY_STRUCTURE_LACLAB001;
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Delete;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, deleteFromUpdates));
            }
        }
    }
}
