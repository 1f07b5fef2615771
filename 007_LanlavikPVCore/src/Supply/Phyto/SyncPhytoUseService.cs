/*
 * Synchronizes phyto use records between a sync client and the server store through two overrides.
 * LoadData fills its added, updated and deleted outputs by calling the DAL's LoadPhytoUses with
 * one filter, switching SyncAction on the static SyncSqlQueryService.CurrentSyncContext before
 * each call. That shared context is what the loads read, and the cursor ids left on it are copied
 * back onto the returned context. UpdateData applies incoming deletions, turns adds that already
 * exist into updates, drops entries whose linked description data was deleted, then updates and
 * inserts. It reports back to the client which ids to delete and which server copies to refresh.
 */
namespace Lanlavik.PV.Core.Supply.Phyto
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Supply.Phyto;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.ServiceModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Sync;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Rules;


    /// <summary>
    /// Sync service for phyto uses; both overrides install the incoming context as
    /// SyncSqlQueryService.CurrentSyncContext before touching the DAL.
    /// </summary>
    public class SyncPhytoUseService : SyncServiceBase, ISyncPhytoUseService
    {
#region SyncServiceBase members

        /// <summary>
        /// Picks the sync actions from which cursor ids are non-null. With AllData, at most one
        /// action runs per call, with delete checked before update and update before insert. Other
        /// data kinds may run insert, then update, then delete in one call, with update and delete
        /// skipped once violations have been merged. Outputs that are not loaded stay as the empty
        /// collections set at the top.
        /// </summary>
        public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            BusinessResult<PhytoUseCollection> phytoUsesBusinessResult;
            PhytoUseCollection phytoUses = null;
            addedEntities = new PhytoUseCollection();
            updatedEntities = new PhytoUseCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();
            // One filter serves every load; the SyncAction on the shared context is what makes
            // each load return added, updated or deleted rows.
            PhytoUseFilter phytoUseFilter = new PhytoUseFilter()
            {
                FilterInfoLevels = FilterInfoLevels.Tenant,
                SyncFilter = syncContext.Parameters,
                UnitConversionMode = UnitConversionMode.WithoutConversion
            };

            PhytoDalService phytoUseDalService = new PhytoDalService(syncContext.SyncConcept);
            // Loads read this static context, so it must be set before any LoadPhytoUses call
            // below.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            SyncSqlQueryService.CurrentSyncContext.OptimizeThreshold = true;

            if (syncContext.DataKind == DataKinds.AllData)
            {
                var lastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
                var lastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;

                if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
                {
                    // Added and updated cursors are cleared only for the delete load and restored
                    // in the finally block, even if the load throws, so the caller's context keeps
                    // them for later calls.
                    SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = null;
                    SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = null;
                    try
                    {
                        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                        phytoUsesBusinessResult = phytoUseDalService.LoadPhytoUses(phytoUseFilter);
                        phytoUses = phytoUsesBusinessResult.Value;
                        businessResult.Merge(phytoUsesBusinessResult);
                        // Deletions go back to the caller as ids only, projected from the loaded
                        // entities.
                        deletedEntityIds = phytoUses.Select(phytoUse => phytoUse.Id).ToList();
                        // Copies the delete cursor left on the shared context by the load back
                        // onto the context this method returns.
                        syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
                    }
                    finally
                    {
                        SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = lastAddedEntityId;
                        SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = lastUpdatedEntityId;
                    }
                }
                else if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
                {
                    // Only the added cursor is cleared for the update load, and the finally block
                    // restores it.
                    SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = null;
                    try
                    {
                        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                        phytoUsesBusinessResult = phytoUseDalService.LoadPhytoUses(phytoUseFilter);
                        updatedEntities = phytoUsesBusinessResult.Value;
                        businessResult.Merge(phytoUsesBusinessResult);
                        syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
                    }
                    finally
                    {
                        SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = lastAddedEntityId;
                    }
                }
                else if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
                {
                    // Insert load is reached only when neither the delete nor the update cursor is
                    // set.
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Insert;
                    phytoUsesBusinessResult = phytoUseDalService.LoadPhytoUses(phytoUseFilter);
                    addedEntities = phytoUsesBusinessResult.Value;
                    businessResult.Merge(phytoUsesBusinessResult);
                    syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
                }
            }
            else
            {
                // Outside AllData, the insert load runs without any violation check; the next two
                // loads run only if no violations have been merged so far.
                if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Insert;
                    phytoUsesBusinessResult = phytoUseDalService.LoadPhytoUses(phytoUseFilter);
                    addedEntities = phytoUsesBusinessResult.Value;
                    businessResult.Merge(phytoUsesBusinessResult);
                    syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
                }

                if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                    phytoUsesBusinessResult = phytoUseDalService.LoadPhytoUses(phytoUseFilter);
                    updatedEntities = phytoUsesBusinessResult.Value;
                    businessResult.Merge(phytoUsesBusinessResult);
                    syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
                }

                if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
                {
                    // Delete load runs last here, after inserts and updates, and again returns ids
                    // rather than entities.
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                    phytoUsesBusinessResult = phytoUseDalService.LoadPhytoUses(phytoUseFilter);
                    phytoUses = phytoUsesBusinessResult.Value;
                    businessResult.Merge(phytoUsesBusinessResult);
                    deletedEntityIds = phytoUses.Select(phytoUse => phytoUse.Id).ToList();
                    syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
                }
            }

            return syncContext;
        }

        /// <summary>
        /// Applies a batch received from the client. The order is deletions first, then the check
        /// for adds that already exist. Outside AllData the linked-data and national-id checks come
        /// next. Updates and inserts come last. Updates and inserts are skipped once businessResult
        /// is no longer successful.
        /// </summary>
        public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");
            businessResult = new BusinessResult();

            // résultat de la méthode
            UpdateDataResult updateDataResult = new UpdateDataResult();

            // conversion des données à synchroniser 
            PhytoUseCollection newPhytoUses = new PhytoUseCollection(addedEntities.Cast<PhytoUse>());
            PhytoUseCollection updatedPhytoUses = new PhytoUseCollection(updatedEntities.Cast<PhytoUse>());
            // Cast throws InvalidCastException if an element is not of the expected type, so
            // callers must pass PhytoUse and Guid sequences.
            List<Guid> deletedPhytoUseIds = deletedEntityIds.Cast<Guid>().ToList();

            // Shared by the delete, existence check, update and add calls; UseDataDomainContext is
            // switched on only around the update.
            PhytoUseFilter phytoUseFilter = new PhytoUseFilter { FilterInfoLevels = FilterInfoLevels.Tenant, DataKinds = DataKinds.Attached, PhytoUseSource = PhytoUseSource.Synchronization, UnitConversionMode = UnitConversionMode.WithoutConversion };
            //pour utiliser le dataSupply
            PhytoDalService phytoInputDalService = new PhytoDalService(syncContext.SyncConcept);
            CommonRuleService commonRuleService = new CommonRuleService();
            PhytoRuleService phytoInputRules = new PhytoRuleService();
            CommonRule commonRule = new CommonRule();
            BusinessResult businessResultInternal;
            // Ids of adds rejected because their description data was deleted; returned to the
            // client as EntityIdsToDelete.
            List<Guid> phytoUseIdsDescriptionDeletedToInform = new List<Guid>();

            PhytoUseCollection phytoUsesToUpdate = new PhytoUseCollection();
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // CallerKind stays Synchro until just before the return, where it is set back to Not.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchro;

            // suppressions
            if (deletedPhytoUseIds.IsNotNullOrEmpty())
            {
                // Deletions run before any other step, and a failing result here blocks the update
                // and add steps later on.
                businessResult.Merge(phytoInputDalService.DeletePhytoUses(new List<Guid>(deletedPhytoUseIds), phytoUseFilter));
            }

            // Vérification des utilisations existantes parmi celles à ajouter
            CheckExistingAddedPhytoUses(businessResult, newPhytoUses, updatedPhytoUses, phytoUseFilter, commonRuleService);

            //    les 2 étapes suivantes seult dans le cas où on n'est pas pour une sync d'ajout
            if (syncContext.DataKind != DataKinds.AllData)
            {
                // Ids of updates rejected for deleted description data; their server copies are
                // reloaded below and sent back for the client to refresh.
                List<Guid> newPhytoUseIdsDescriptionDeletedData = new List<Guid>();
                businessResultInternal = phytoInputRules.CheckPhytoUseLinkedData(newPhytoUses);
                if (businessResultInternal.HasViolations())
                {
                    businessResult.Merge(businessResultInternal);
                    // Only the DescriptionDataDeleted violation kind removes entries; other
                    // violations are merged into the result but leave the collections untouched.
                    foreach (Guid phytoUseId in commonRule.GetViolatedEntityIds(businessResultInternal, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                    {
                        // The Contains check adds each id to the inform list once and runs the
                        // removal once per id.
                        if (!phytoUseIdsDescriptionDeletedToInform.Contains(phytoUseId))
                        {
                            phytoUseIdsDescriptionDeletedToInform.Add(phytoUseId);
                            newPhytoUses.RemoveAll(item => item.Id == phytoUseId);
                        }
                    }
                }

                businessResultInternal = phytoInputRules.CheckPhytoUseLinkedData(updatedPhytoUses);

                if (businessResultInternal.HasViolations())
                {
                    businessResult.Merge(businessResultInternal);
                    // An update with deleted description data is dropped. Its id is collected so
                    // the stored record can be returned. For example, update X fails here: X
                    // leaves updatedPhytoUses, is loaded by key and sent back in EntitiesToUpdate.
                    foreach (Guid phytoUseId in commonRule.GetViolatedEntityIds(businessResultInternal, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                    {
                        updatedPhytoUses.RemoveAll(item => item.Id == phytoUseId);
                        if (!newPhytoUseIdsDescriptionDeletedData.Contains(phytoUseId))
                        {
                            newPhytoUseIdsDescriptionDeletedData.Add(phytoUseId);
                        }
                    }
                }

                if (newPhytoUseIdsDescriptionDeletedData.Any())
                {
                    PhytoUseFilter phytoUseDeletedFilter = new PhytoUseFilter() { SyncFilter = new SyncFilter() { IdsToLoad = newPhytoUseIdsDescriptionDeletedData }, FilterInfoLevels = FilterInfoLevels.Tenant, DataKinds = DataKinds.Attached, PhytoUseSource = PhytoUseSource.Synchronization };
                    // The load by id needs primary-key mode; mode is set back to ByCritera right
                    // after so later loads on the shared context use criteria again.
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.ByPrimaryKey;
                    var phytoUseBusinessResult = phytoInputDalService.LoadPhytoUses(phytoUseDeletedFilter);
                    PhytoUseCollection deletedPhytoUsesInternal = phytoUseBusinessResult.Value;
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.ByCritera;
                    // Reloaded entities are kept only when the load had no violations and returned
                    // rows, but its result is merged either way.
                    if (!phytoUseBusinessResult.HasViolations() && deletedPhytoUsesInternal != null && deletedPhytoUsesInternal.Any())
                    {
                        phytoUsesToUpdate.AddRange(deletedPhytoUsesInternal);
                    }
                    businessResult.Merge(phytoUseBusinessResult);
                }

                // Adds and updates left after the linked-data pruning are checked together for
                // national ids.
                PhytoUseCollection phytoUsesToCheck = new PhytoUseCollection();

                foreach (PhytoUse phytoUseToAdd in newPhytoUses)
                {
                    phytoUsesToCheck.Add(phytoUseToAdd);
                }

                foreach (PhytoUse phytoUseToUpdate in updatedPhytoUses)
                {
                    phytoUsesToCheck.Add(phytoUseToUpdate);
                }

                businessResultInternal = phytoInputRules.CheckPhytoUseNationalId(phytoUsesToCheck);
                if (businessResultInternal.HasViolations())
                {
                    businessResult.Merge(businessResultInternal);
                    // Entries flagged here are removed only from newPhytoUses and only if not
                    // already in the inform list. Flagged updates stay in updatedPhytoUses, and
                    // these ids are not added to EntityIdsToDelete.
                    foreach (Guid phytoUseId in commonRule.GetViolatedEntityIds(businessResultInternal, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                    {
                        if (!phytoUseIdsDescriptionDeletedToInform.Contains(phytoUseId))
                        {
                            newPhytoUses.RemoveAll(item => item.Id == phytoUseId);
                        }
                    }
                }
            }

            // mises à jour
            if (businessResult.IsSuccess && updatedPhytoUses.IsNotNullOrEmpty())
            {
                // UseDataDomainContext is on only for the update call and is switched off before
                // the add call reuses the filter.
                phytoUseFilter.UseDataDomainContext = true;
                BusinessResult updateBusinessResult = phytoInputDalService.UpdatePhytoUses(new PhytoUseCollection(updatedPhytoUses), phytoUseFilter);
                phytoUseFilter.UseDataDomainContext = false;
                businessResult.Merge(updateBusinessResult);
            }

            // ajouts
            if (businessResult.IsSuccess && newPhytoUses.IsNotNullOrEmpty())
            {
                // Inserts whatever adds survived the existence checks and the pruning above.
                BusinessResult insertBusinessResult = phytoInputDalService.AddPhytoUses(new PhytoUseCollection(newPhytoUses), phytoUseFilter);
                businessResult.Merge(insertBusinessResult);
            }

            // données à renvoyer au client
            updateDataResult.EntityIdsToDelete = phytoUseIdsDescriptionDeletedToInform;
            // Server copies reloaded for rejected updates, for the client to overwrite its local
            // versions.
            updateDataResult.EntitiesToUpdate = phytoUsesToUpdate;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts are taken after pruning: adds turned into updates count as updates. The
            // deleted count is the number of requested ids, not of confirmed deletions.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = newPhytoUses.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedPhytoUseIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedPhytoUses.Count;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Not;
            return updateDataResult;
        }
#endregion

#region Méthodes privées

        /// <summary>
        /// Mutates both collections in place and does nothing when there are no adds. First, add
        /// ids already present in the PV.PhytoUse table are moved to the updates. For example, adds
        /// {A, B} where A exists become adds {B} and updates gain A. Then GetExistingPhytoUse is
        /// asked about the remaining adds, and its matches are only removed, not moved to updates.
        /// </summary>
        private static void CheckExistingAddedPhytoUses(BusinessResult businessResult, PhytoUseCollection addedPhytoUses, PhytoUseCollection updatedPhytoUses, PhytoUseFilter phytoUseFilter, CommonRuleService commonRuleService)
        {
            if (addedPhytoUses.IsNotNullOrEmpty())
            {
                BusinessResult existingPhytoUsesIdBusinessResult = new BusinessResult();
                List<Guid> existingPhytoUseIds = new List<Guid>();
                //Verification des ids d'apports
                existingPhytoUseIds = commonRuleService.GetExistingIds<Guid>(addedPhytoUses.Select(item => item.Id).ToList(), "PV.PhytoUse", "Id", null, existingPhytoUsesIdBusinessResult);
                businessResult.Merge(existingPhytoUsesIdBusinessResult);
                // Adds are moved only when the id lookup had no violations and found ids;
                // otherwise they all stay as adds.
                if (!existingPhytoUsesIdBusinessResult.HasViolations() && existingPhytoUseIds != null && existingPhytoUseIds.Count > 0)
                {
                    updatedPhytoUses.AddRange(addedPhytoUses.Where(item => existingPhytoUseIds.Contains(item.Id)));
                    addedPhytoUses.RemoveAll(item => existingPhytoUseIds.Contains(item.Id));
                }

                //Verification des apports pour l'appareil
                BusinessResult<List<Guid>> existingPhytoUseIdsBr = PhytoDalService.GetExistingPhytoUse(addedPhytoUses, phytoUseFilter);
                businessResult.Merge(existingPhytoUseIdsBr);
                // The second check removes matches only when its result succeeded and returned a
                // non-empty list.
                if (existingPhytoUseIdsBr.IsSuccess && !existingPhytoUseIdsBr.Value.IsNullOrEmpty())
                {
                    addedPhytoUses.RemoveAll(item => existingPhytoUseIdsBr.Value.Contains(item.Id));
                }
            }
        }


#endregion
    }
}
