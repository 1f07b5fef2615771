/*
 * Gathers a target's server-side changes for a synchronization session and applies the changes
 * sent by the agent. LoadData runs the same target query three times against the shared
 * SyncSqlQueryService.CurrentSyncContext, switching its SyncAction between Add, Update and Delete
 * so each pass returns a different change set. UpdateData first deletes, then reconciles added
 * targets against server data, then updates, adds and switches ids. It returns, through
 * UpdateDataResult, the server entities the agent must create and the old-to-new id pairs it must
 * switch. Both methods store the incoming syncContext in the shared static context before any DAL
 * call, because the sync queries read it from there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.List.Target
{
    /// <summary>
    /// Defines a service class as the synchronization procedure of the targets.
    /// </summary>
    /// <seealso cref="Lanlavik.PV.Sync.SyncServiceBase" />
    /// <seealso cref="ISyncTargetService" />
    public class SyncTargetService : PV.Sync.SyncServiceBase, ISyncTargetService
    {
        /// <summary>
        /// Loads data.
        /// </summary>
        /// <param name="syncContext">Context of the synchronization session.</param>
        /// <param name="addedEntities">Added entities.</param>
        /// <param name="updatedEntities">Updated entities.</param>
        /// <param name="deletedEntityIds">Ids of the deleted entities.</param>
        /// <param name="businessResult">Outputs the result of the operation.</param>
        /// <returns>Synchronization context.</returns>
        public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // 1. Check null parameter.
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

            // Every output starts as null, so a pass skipped after an earlier violation leaves its
            // output null rather than empty.
            TargetCollection targetCollection = null;
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();

            TargetFilter filter = new TargetFilter()
            {
                 FilterInfoLevels = FilterInfoLevels.Sync,
                 SyncFilter = syncContext.Parameters
            };

            // Sets the current synchronization context.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // The DAL query changes with SyncAction, so the same filter object yields added,
            // updated or deleted rows depending on this value.
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;

            addedEntities = new TargetDalService().LoadTargets(filter, businessResult);
            // The DAL records the last id it reached on the shared context; it is copied back onto
            // the returned syncContext.
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            // Each later pass runs only if no earlier pass reported a violation, so one failure
            // stops the remaining loads.
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                updatedEntities = new TargetDalService().LoadTargets(filter, businessResult);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;

            }
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                targetCollection = new TargetDalService().LoadTargets(filter, businessResult);
                // Select is deferred, so the ids are projected from targetCollection only when the
                // caller enumerates deletedEntityIds.
                deletedEntityIds = targetCollection.Select(target => target.Id);
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            return syncContext;
        }

        /// <summary>
        /// Updates data.
        /// </summary>
        /// <param name="syncContext">Context of the synchronization.</param>
        /// <param name="addedEntities">Added entities sent by the Agent. Must be not null.</param>
        /// <param name="updatedEntities">Updated entities sent by the Agent. Must be not null.</param>
        /// <param name="deletedEntityIds">Deleted entity ids sent by the Agent. Must be not null.</param>
        /// <param name="switchedEntityIds">Switched entity ids sent by the Agent.</param>
        /// <param name="businessResult">Outputs the result of the operation.</param>
        /// <returns>Business result completed. </returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds, System.Collections.Generic.Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // 1. Check null parameter.
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            businessResult = new BusinessResult();
            // Each step writes into its own result so the method can inspect that step alone
            // before merging it into businessResult.
            BusinessResult switchedEntitiesBusinessResult = new BusinessResult();
            BusinessResult targetsBusinessResult = new BusinessResult();
            BusinessResult deletedEntitiesBusinessResult = new BusinessResult();
            BusinessResult existingEntitiesBusinessResult = new BusinessResult();
            UpdateDataResult updateDataResult = new UpdateDataResult();


            TargetCollection addedTargets = new TargetCollection(addedEntities.Cast<Common.List.Target.Target>());

            TargetCollection updatedTargets = new TargetCollection(updatedEntities.Cast<Common.List.Target.Target>());

            List<Guid> targetIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();

            TargetCollection entitiesToAdd = new TargetCollection();
            TargetDalService targetDalService = new TargetDalService();
            CommonRuleService commonRuleService = new CommonRuleService();
            CommonRule commonRule = new CommonRule();

            TargetFilter filter = new TargetFilter()
            {
                FilterInfoLevels = FilterInfoLevels.Sync
            };

            List<Guid> targetIdsToRecreate = new List<Guid>();

            List<Guid> existingTargetIds = new List<Guid>();

            Dictionary<Guid, Guid> switchedTargetIds = new Dictionary<Guid, Guid>();
            Dictionary<object, object> entityIdsToSwitch = new Dictionary<object, object>();

            // Set the currrent sync context.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Set caller kind
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

            if (targetIdsToDelete.IsNotNullOrEmpty())
            {
                // A copy is passed, so targetIdsToDelete can still be trimmed below independently
                // of whatever the DAL does with its list.
                targetDalService.DeleteTargets(new List<Guid>(targetIdsToDelete), filter, deletedEntitiesBusinessResult);
            }

            // Recreate entities for which id deletion failed.
            targetIdsToRecreate = commonRule.GetViolatedEntityIds(deletedEntitiesBusinessResult, "Id", new int[] { BusinessErrorKindsPV.EntityRef.UsingError });

            // Ids whose deletion hit a UsingError are reloaded in full and returned in
            // EntitiesToAdd so the agent recreates them. In this branch the deletion violations
            // are not merged into businessResult; otherwise they are merged at the else branch.
            if (targetIdsToRecreate != null && targetIdsToRecreate.Any())
            {
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.All;

                TargetFilter recreationFilter = new TargetFilter()
                { 
                    SyncFilter = new SyncFilter { IdsToLoad = targetIdsToRecreate },
                    FilterInfoLevels = FilterInfoLevels.Sync
                };
                entitiesToAdd.AddRange(targetDalService.LoadTargets(recreationFilter, targetsBusinessResult));
                businessResult.Merge(targetsBusinessResult);

                if (targetIdsToDelete.IsNotNullOrEmpty())
                {
                    // Removing these ids keeps DeletedEntitiesCount to the deletions that
                    // succeeded, e.g. three ids sent, one failing with UsingError, gives a count
                    // of two.
                    targetIdsToDelete.RemoveAll(undeletedTargetIds => targetIdsToRecreate.Contains(undeletedTargetIds));
                }

                // LoadingMode goes back to Sync so later queries on the shared context return to
                // sync filtering.
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Sync;
            }
            else
            {
                businessResult.Merge(deletedEntitiesBusinessResult);
            }

            // If an entity with the same id exists on the server, synchronized it.
            if (addedTargets != null && addedTargets.Any())
            {
                // Checks which of the added ids already exist in PV.Target; for example added {A,
                // B} with B existing sends B to the update list and leaves only A to insert.
                existingTargetIds = commonRuleService.GetExistingIds(addedTargets.Select(item => item.Id).ToList(), "PV.Target", "Id", null, existingEntitiesBusinessResult);

                businessResult.Merge(existingEntitiesBusinessResult);

                // If the existence check failed, nothing is moved and all added targets stay in
                // the add list.
                if (!existingEntitiesBusinessResult.HasViolations() && existingTargetIds != null && existingTargetIds.Any())
                {
                    updatedTargets.AddRange(addedTargets.Where(item => existingTargetIds.Contains(item.Id)));

                    addedTargets.RemoveAll(item => existingTargetIds.Contains(item.Id));
                }
            }

            // Recognition runs only for non-Reference data and outside conflict updates, and loads
            // with LoadingMode.All for its lookups.
            if (syncContext.DataKind != DataKinds.Reference && !syncContext.IsUpdatingConflictedData && addedTargets != null && addedTargets.Any())
            {
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.All;

                TargetFilter recognitionFilter = new TargetFilter
                {
                    FilterInfoLevels = FilterInfoLevels.Sync,
                    SyncFilter = new SyncFilter(),
                    DefaultFilterSettings = new DefaultFilterSettings()
                };

                foreach (Common.List.Target.Target target in addedTargets)
                {
                    recognitionFilter.NationalId = target.NationalId;
                    recognitionFilter.Name = target.Name;

                    // A target is matched only when it has both a non-empty Name and a non-empty
                    // NationalId; others stay in the add list unchanged.
                    if (!string.IsNullOrEmpty(recognitionFilter.Name) && recognitionFilter.NationalId.HasValue && recognitionFilter.NationalId != Guid.Empty)
                    {
                        targetsBusinessResult = new BusinessResult();
                        // A fresh result per target lets each lookup's violations be merged
                        // separately.
                        Common.List.Target.Target recognizedEntity = TargetHelperService.GetRecognizedTarget(target, null, recognitionFilter, targetsBusinessResult);

                        businessResult.Merge(targetsBusinessResult);
                        if (recognizedEntity != null)
                        {
                            // Maps the agent's id to the recognized server id; Dictionary.Add
                            // throws if the same added id appears twice.
                            entityIdsToSwitch.Add(target.Id, recognizedEntity.Id);

                            // The recognized server entity is returned so the agent can store it
                            // under the server id.
                            entitiesToAdd.Add(recognizedEntity);
                        }
                    }
                }

                // Recognized targets are dropped in a separate pass, after the enumeration of
                // addedTargets has finished.
                foreach (var oldId in entityIdsToSwitch.Keys)
                {
                    addedTargets.RemoveAll(item => item.Id == (Guid)oldId);
                }

                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Sync;
            }

            // Updates run before inserts, and each write runs only if every earlier step
            // succeeded.
            if (businessResult.IsSuccess && updatedTargets.Any())
            {
                BusinessResult updatedEntitiesBusinessResult = new BusinessResult();

                targetDalService.UpdateTargets(updatedTargets, filter, updatedEntitiesBusinessResult);

                businessResult.Merge(updatedEntitiesBusinessResult);
            }

            if (businessResult.IsSuccess && addedTargets.Any())
            {
                BusinessResult addedEntitiesBusinessResult = new BusinessResult();

                targetDalService.AddTargets(addedTargets, filter, null, addedEntitiesBusinessResult);

                businessResult.Merge(addedEntitiesBusinessResult);

            }

            // switchedEntityIds is not null-checked above, so a null or empty dictionary simply
            // skips this step.
            if (businessResult.IsSuccess && switchedEntityIds.IsNotNullOrEmpty())
            {
                foreach (var id in switchedEntityIds.Keys)
                {
                    switchedEntityIds.TryGetValue(id, out object switchId);
                    // Pairs with a null target id are skipped; both key and value are unboxed to
                    // Guid, so any other type throws here.
                    if (switchId != null)
                    {
                        switchedTargetIds.Add((Guid)id, (Guid)switchId);
                    }
                }

                targetDalService.SwitchTargets(switchedTargetIds, switchedEntitiesBusinessResult);
                businessResult.Merge(switchedEntitiesBusinessResult);

                // The old ids are deleted only after the switch succeeded, with those deletion
                // violations going straight into businessResult.
                if (!switchedEntitiesBusinessResult.HasViolations())
                {
                    TargetFilter deleteFilter = new TargetFilter();
                    deleteFilter.FilterInfoLevels = FilterInfoLevels.Sync;
                    targetDalService.DeleteTargets(switchedTargetIds.Keys.ToList(), deleteFilter, businessResult);
                }
            }

            updateDataResult.EntitiesToAdd = entitiesToAdd;
            updateDataResult.EntityIdsToSwitch = entityIdsToSwitch;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts reflect the lists after reconciliation: added targets moved to updates or
            // recognized are not counted as added.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedTargets.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = targetIdsToDelete.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedTargets.Count;

            // Resets the caller kind set to Synchronization at the start of the method.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Undefined;

            return updateDataResult;
        }
    }
}
