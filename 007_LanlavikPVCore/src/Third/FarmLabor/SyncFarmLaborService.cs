/*
 * Synchronizes farm labor records between two sides of a sync exchange. LoadData reads the added,
 * updated and deleted records by running the same filtered load three times and switching the
 * SyncAction on SyncSqlQueryService.CurrentSyncContext between the loads. UpdateData applies
 * incoming changes in a fixed order. Deletions are previewed and the in-use records held back, and
 * adds whose ids already exist become updates. Linked-data and business checks then drop or
 * redirect failing records, and only after that are adds and updates saved. Records the caller
 * must correct come back through UpdateDataResult, with sync messages recorded in the
 * BusinessResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Sync;


namespace Lanlavik.PV.Core.Third.FarmLabor
{
    using FarmLabor = Lanlavik.PV.Common.Third.FarmLabor.FarmLabor;
    /// <summary>
    /// Declares no fields of its own; each call builds its own DAL and rule services. Calls share
    /// state only through SyncSqlQueryService.CurrentSyncContext.
    /// </summary>
    public class SyncFarmLaborService : SyncServiceBase, ISyncFarmLaborService
    {
        #region ISyncFarmLaborService Membres

        /// <summary>
        /// Récupérer les données à synchroniser d'échanges
        /// </summary>
        /// <param name="syncContext"></param>
        /// <param name="addedEntities"></param>
        /// <param name="updatedEntities"></param>
        /// <param name="deletedEntityIds"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // Filled only by the delete load, which runs only when the earlier loads recorded no
            // violation.
            FarmLaborCollection deletedFarmLabor = null;

            FarmLaborDalService farmLaborDalService = new FarmLaborDalService();

            // Out parameters start as null. The update and delete outputs stay null when an
            // earlier load reports violations, so callers must handle null enumerables.
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;

            businessResult = new BusinessResult();

            // One filter serves all three loads: long loading level, entity and linked-entity
            // info, and definition, infos and address details. Only the SyncAction on the current
            // context changes between the calls.
            FarmLaborFilter farmLaborFilter = new FarmLaborFilter
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.ForEntity | FilterInfoLevels.ForLinkedEntity,
                LoadingLevel = LoadingLevel.Long,
                FarmLaborInfoLevels = FarmLaborInfoLevels.Definition | FarmLaborInfoLevels.Infos | FarmLaborInfoLevels.Address,
                DefaultFilterSettings = new DefaultFilterSettings()
            };

            // The SyncAction values below are written through
            // SyncSqlQueryService.CurrentSyncContext, so the context must be published there
            // before the first write.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            #region Ajout

            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;

            // No id list is passed; the add set comes from the filter while SyncAction.Add is set.
            addedEntities = farmLaborDalService.LoadFarmLabors(farmLaborFilter, null, businessResult);

            // Copies the progress marker reported on the current context back into the returned
            // context; the update and delete loads do the same for their own markers.
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            #endregion

            #region Modification

            // Each later phase runs only while no violation has been recorded, so a failed add
            // load also skips the update and delete loads.
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;

                updatedEntities = farmLaborDalService.LoadFarmLabors(farmLaborFilter, null, businessResult);

                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            #endregion

            #region Suppression

            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;

                deletedFarmLabor = farmLaborDalService.LoadFarmLabors(farmLaborFilter, null, businessResult);

                // Only the ids of deleted records are returned. Select is deferred, so the ids are
                // read from deletedFarmLabor only when the caller enumerates them.
                deletedEntityIds = deletedFarmLabor.Select(farmLabor => farmLabor.Id);

                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            #endregion

            // Returns the same context instance that was passed in, now carrying the last added,
            // updated and deleted ids.
            return syncContext;
        }

        /// <summary>
        /// Mettre à jour les données synchronisées
        /// </summary>
        /// <param name="syncContext"></param>
        /// <param name="addedEntities"></param>
        /// <param name="updatedEntities"></param>
        /// <param name="deletedEntityIds"></param>
        /// <param name="switchedEntityIds"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // All four inputs are checked before any service or filter is built.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            SyncFarmLaborRuleService syncFarmLaborRuleService = new SyncFarmLaborRuleService();
            FarmLaborRuleService farmLaborRuleService = new FarmLaborRuleService();
            FarmLaborDalService farmLaborDalService = new FarmLaborDalService();

            UpdateDataResult updateDataResult = new UpdateDataResult();

            businessResult = new BusinessResult();

            // Built like the LoadData filter. It is reused for the target reload near the end and
            // for the saves, where its info levels are narrowed.
            FarmLaborFilter farmLaborFilter = new FarmLaborFilter
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.ForEntity | FilterInfoLevels.ForLinkedEntity,
                LoadingLevel = LoadingLevel.Long,
                FarmLaborInfoLevels = FarmLaborInfoLevels.Definition | FarmLaborInfoLevels.Infos | FarmLaborInfoLevels.Address,
                DefaultFilterSettings = new DefaultFilterSettings()
            };

            // Starts an empty id list on the sync parameters. Records redirected by the business
            // checks add their ids here so they can be reloaded from the target and sent back.
            farmLaborFilter.SyncFilter.IdsToLoad = new List<Guid>();

            // Cast fails with InvalidCastException when ToList reaches an item that is not a
            // FarmLabor.
            FarmLaborCollection farmLaborsToAdd = new FarmLaborCollection(addedEntities.Cast<FarmLabor>().ToList());
            FarmLaborCollection farmLaborsToUpdate = new FarmLaborCollection(updatedEntities.Cast<FarmLabor>().ToList());
            // Collects target-side copies and unicity-corrected records, returned to the caller in
            // EntitiesToUpdate.
            FarmLaborCollection farmLaborsToSendBack = new FarmLaborCollection();
            // Ids rejected by the linked-data checks, returned to the caller as EntityIdsToDelete.
            List<Guid> deletedFarmLaborIdsNotToApply = new List<Guid>();
            List<Guid> farmLaborIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();

            // Only incoming adds are checked for prior existence. Their ids are taken before any
            // list is filtered.
            List<Guid> farmLaborIdsToCheck = farmLaborsToAdd.Select(farmLabor => farmLabor.Id).ToList();

            List<Guid> existingFarmLaborIds = null;
            List<Guid> unexistingFarmLaborIds = null;

            CommonRuleService commonRuleService = new CommonRuleService();

            // Published so LoadingMode can be switched through
            // SyncSqlQueryService.CurrentSyncContext below. Each switch to FarmGroup is set back
            // to All right after its load.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            #region Suppression

            // Skipped when no ids were sent for deletion.
            if (businessResult.IsSuccess && farmLaborIdsToDelete.Any())
            {
                // The preview writes to its own result, so its violations are read here without
                // being merged into businessResult.
                BusinessResult deletingPreviewResult = new BusinessResult();
                // The unused records are deleted here and the used ones only hidden; its
                // UsingError violations name the records that are still in use.
                farmLaborDalService.DeleteFarmLabors(farmLaborFilter, farmLaborIdsToDelete, DeleteScope.Preview, deletingPreviewResult);

                // Only UsingError violations matter here. Any other kind in the preview result is
                // neither merged nor acted on.
                BusinessViolationCollection violations = deletingPreviewResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError);

                if (violations != null && violations.Any())
                {
                    List<Guid> farmLaborIdsWithViolations = new List<Guid>();

                    foreach (var violation in violations)
                    {
                        // Each violation identifies its record by the Guid stored under the Id key
                        // of its entity reference.
                        farmLaborIdsWithViolations.Add((Guid)violation.EntityRefKey["Id"]);
                    }

                    // A separate result keeps loading errors apart until they are merged below.
                    BusinessResult loadingBusinessResult = new BusinessResult();

                    // Loads the in-use records in farm group mode, with the ids restricted to
                    // those named by the violations.
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.FarmGroup;

                    var parameters = syncContext.Parameters;
                    parameters.IdsToLoad = farmLaborIdsWithViolations;

                    var farmLaborFilterTmp = new FarmLaborFilter
                    {
                        LoadingLevel = LoadingLevel.Long,
                        FilterInfoLevels = FilterInfoLevels.ForEntity | FilterInfoLevels.ForLinkedEntity,
                        SyncFilter = parameters,
                        FarmLaborInfoLevels = FarmLaborInfoLevels.Definition | FarmLaborInfoLevels.Infos | FarmLaborInfoLevels.Address,
                        DefaultFilterSettings = new DefaultFilterSettings()
                    };

                    // Example: deletes {A, B, C} with A and C in use load A and C here. Both get a
                    // DeletedModified message and are dropped from the delete list, so only B is
                    // counted as deleted.
                    var farmLaborsInFarmGroup = farmLaborDalService.LoadFarmLabors(farmLaborFilterTmp, farmLaborIdsWithViolations, loadingBusinessResult);

                    // Reset so later loads run in the default mode.
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.All;

                    // Loading violations join the main result, which can stop every later step
                    // that is gated on IsSuccess.
                    businessResult.Merge(loadingBusinessResult);

                    foreach (var farmLaborInFarmGroup in farmLaborsInFarmGroup)
                    {
                        syncFarmLaborRuleService.AddBusinessSyncMessage(farmLaborInFarmGroup, new SyncFarmLaborMessageParameters
                        {
                            MessageId = "Core.Third.FarmLabor.Message.GenericFarmLaborSyncMessage",
                            ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                        }, null, businessResult);

                        // Removing the id keeps the deletion count at the end from including
                        // records that were found in use.
                        farmLaborIdsToDelete.Remove(farmLaborInFarmGroup.Id);
                    }

                    // The in-use records whose deletion was refused are returned to the caller in
                    // EntitiesToAdd.
                    updateDataResult.EntitiesToAdd = farmLaborsInFarmGroup;
                }
            }

            // Incoming adds whose id is found by GetExistingIds against PV.FarmLabor and
            // FarmLaborId are handled as updates instead.
            if (businessResult.IsSuccess && farmLaborIdsToCheck != null && farmLaborIdsToCheck.Any())
            {
                existingFarmLaborIds = commonRuleService.GetExistingIds<Guid>(farmLaborIdsToCheck, "PV.FarmLabor", "FarmLaborId", null, businessResult);
                if (businessResult.IsSuccess && existingFarmLaborIds != null && existingFarmLaborIds.Any())
                {
                    // Example: adds {A, B} with A already stored moves A to the update list and
                    // leaves the add list as {B}. The moved items are copied out before RemoveAll
                    // runs.
                    List<FarmLabor> farmLaborsToAddConvertedToUpdate = farmLaborsToAdd.Where(item => existingFarmLaborIds.Contains(item.Id)).ToList();

                    farmLaborsToUpdate.AddRange(farmLaborsToAddConvertedToUpdate);

                    farmLaborsToAdd.RemoveAll(item => existingFarmLaborIds.Contains(item.Id));
                }
            }

            #endregion

            #region Contrôles des données

            // Linked-data checks run on updates first, then on adds. Each check writes to a fresh
            // result, so only its own violations drive the removals.
            BusinessResult checkBusinessResult = new BusinessResult();

            farmLaborRuleService.CheckLinkedData(farmLaborsToUpdate, checkBusinessResult);

            if (checkBusinessResult.HasViolations())
            {
                businessResult.Merge(checkBusinessResult);

                // Each violating record is dropped from the update list and its id is returned for
                // deletion. A record with several violations adds its id once per violation.
                foreach (var violation in checkBusinessResult.AllViolations())
                {
                    Guid farmLaborId = (Guid)violation.EntityRefKey["Id"];

                    deletedFarmLaborIdsNotToApply.Add(farmLaborId);

                    farmLaborsToUpdate.RemoveAll(farmLabor => farmLabor.Id == farmLaborId);
                }
            }

            // Same handling for adds, which by now exclude the records moved to updates above.
            checkBusinessResult = new BusinessResult();
            farmLaborRuleService.CheckLinkedData(farmLaborsToAdd, checkBusinessResult);
            if (checkBusinessResult.HasViolations())
            {
                businessResult.Merge(checkBusinessResult);

                foreach (var violation in checkBusinessResult.AllViolations())
                {
                    Guid farmLaborId = (Guid)violation.EntityRefKey["Id"];

                    deletedFarmLaborIdsNotToApply.Add(farmLaborId);

                    farmLaborsToAdd.RemoveAll(farmLabor => farmLabor.Id == farmLaborId);
                }
            }

            // Existence and business checks are skipped when the context is re-applying conflicted
            // data.
            if (!syncContext.IsUpdatingConflictedData)
            {
                // Updates whose id is reported as missing get a DeletedModified message and are
                // removed, so they are neither updated nor added here.
                unexistingFarmLaborIds = commonRuleService.GetUnexistingIds<Guid>(farmLaborsToUpdate.Select(item => item.Id).ToList(), "PV.FarmLabor", "FarmLaborId", null, businessResult);

                if (businessResult.IsSuccess && unexistingFarmLaborIds != null && unexistingFarmLaborIds.Any())
                {
                    foreach (Guid unexistingFarmLaborId in unexistingFarmLaborIds)
                    {
                        // Finds the update record for each missing id; the ids checked were taken
                        // from this same list.
                        FarmLabor farmLaborConvertedInAdd = farmLaborsToUpdate.First(item => item.Id == unexistingFarmLaborId);

                        syncFarmLaborRuleService.AddBusinessSyncMessage(farmLaborConvertedInAdd, new SyncFarmLaborMessageParameters
                        {
                            MessageId = "Core.Third.FarmLabor.Message.GenericFarmLaborSyncMessage",
                            ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                        }, null, businessResult);
                    }

                    farmLaborsToUpdate.RemoveAll(item => unexistingFarmLaborIds.Contains(item.Id));
                }

                // The business checks are bypassed only when the farm group has been merged and
                // the organism runs in client-server mobility mode.
                if(!(syncContext.FarmGroupMerged && ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.ClientServer))
                {
                    if(businessResult.IsSuccess)
                    {
                        // Adds and updates are checked together in one combined collection. The
                        // source lists themselves are not changed by this step.
                        var farmLabors = new FarmLaborCollection();

                        farmLabors.AddRange(farmLaborsToAdd);
                        farmLabors.AddRange(farmLaborsToUpdate);

                        BusinessResult checkFarmLaborsBusinessResult = new BusinessResult();
                        farmLaborRuleService.CheckFarmLabors(farmLabors, checkFarmLaborsBusinessResult);

                        // The check result is never merged into businessResult. Its violations
                        // only steer records into the three redirect lists, and sync messages are
                        // written instead.
                        if (!checkFarmLaborsBusinessResult.IsSuccess)
                        {
                            FarmLaborCollection convertedFarmLaborsInAdd = new FarmLaborCollection();
                            FarmLaborCollection convertedFarmLaborsInUpdate = new FarmLaborCollection();
                            FarmLaborCollection convertedFarmLaborsInDelete = new FarmLaborCollection();

                            // Each violation kind is sorted into its own list: Unicity goes to the
                            // add list, DateToDate to the update list, and UsingError to the
                            // delete list. A record enters a list only for a violation set on its
                            // own entity reference. The Exists test keeps any record from entering
                            // a list twice. The break adds at most one record per entity reference.
                            foreach (var violation in checkFarmLaborsBusinessResult.AllViolations())
                            {
                                foreach (var entityRef in checkFarmLaborsBusinessResult.EntitiesRef)
                                {
                                    if (!entityRef.AllViolations().Contains(violation))
                                        continue;

                                    if (violation.ErrorKind == BusinessErrorKindsPV.EntityRef.Unicity)
                                    {
                                        foreach(FarmLabor farmLabor in farmLabors)
                                        {
                                            if (entityRef.IdEntity.Match(farmLabor) && !convertedFarmLaborsInAdd.Exists(item => item == farmLabor))
                                            {
                                                convertedFarmLaborsInAdd.Add(farmLabor);
                                                break;
                                            }
                                        }
                                    }
                                    else if (violation.ErrorKind == BusinessErrorKindsPV.FieldRef.DateToDate)
                                    {
                                        foreach (FarmLabor farmLabor in farmLabors)
                                        {
                                            if (entityRef.IdEntity.Match(farmLabor) && !convertedFarmLaborsInUpdate.Exists(item => item == farmLabor))
                                            {
                                                convertedFarmLaborsInUpdate.Add(farmLabor);
                                                break;
                                            }
                                        }
                                    }
                                    else if (violation.ErrorKind == BusinessErrorKindsPV.EntityRef.UsingError)
                                    {
                                        foreach (FarmLabor farmLabor in farmLabors)
                                        {
                                            if (entityRef.IdEntity.Match(farmLabor) && !convertedFarmLaborsInDelete.Exists(item => item == farmLabor))
                                            {
                                                convertedFarmLaborsInDelete.Add(farmLabor);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Unicity records get SetUnicity and a DeletedExistingInseeCode
                            // message, and are sent back. They stay in their add or update list,
                            // so they are still saved below if the result remains successful.
                            if (convertedFarmLaborsInAdd != null && convertedFarmLaborsInAdd.Any())
                            {
                                farmLaborRuleService.SetUnicity(convertedFarmLaborsInAdd);

                                if (businessResult.IsSuccess)
                                {
                                    foreach (FarmLabor farmLabor in convertedFarmLaborsInAdd)
                                    {
                                        syncFarmLaborRuleService.AddBusinessSyncMessage(farmLabor, new SyncFarmLaborMessageParameters
                                        {
                                            MessageId = "Core.Third.FarmLabor.Message.GenericFarmLaborSyncMessage",
                                            ErrorKind = BusinessErrorKindsPV.Sync.FarmLaborRef.DeletedExistingInseeCode
                                        }, null, businessResult);
                                    }

                                    farmLaborsToSendBack.AddRange(convertedFarmLaborsInAdd);
                                }
                            }

                            // DateToDate records are dropped from the update list and queued by id
                            // for reload from the target, with a UsedFarmLabor message. Remove
                            // only touches the update list, so a record from the add list stays
                            // there.
                            if (convertedFarmLaborsInUpdate != null && convertedFarmLaborsInUpdate.Any())
                            {
                                foreach (FarmLabor farmLabor in convertedFarmLaborsInUpdate)
                                {
                                    farmLaborsToUpdate.Remove(farmLabor);

                                    farmLaborFilter.SyncFilter.IdsToLoad.Add(farmLabor.Id);

                                    syncFarmLaborRuleService.AddBusinessSyncMessage(farmLabor, new SyncFarmLaborMessageParameters
                                    {
                                        MessageId = "Core.Third.FarmLabor.Message.GenericFarmLaborSyncMessage",
                                        ErrorKind = BusinessErrorKindsPV.Sync.FarmLaborRef.UsedFarmLabor
                                    }, null, businessResult);
                                }
                            }

                            // UsingError records take the same path, with a
                            // UsedOnOhterFarmGroupFarmLabor message.
                            if (convertedFarmLaborsInDelete != null && convertedFarmLaborsInDelete.Any())
                            {
                                foreach (FarmLabor farmLabor in convertedFarmLaborsInDelete)
                                {
                                    farmLaborsToUpdate.Remove(farmLabor);

                                    farmLaborFilter.SyncFilter.IdsToLoad.Add(farmLabor.Id);

                                    syncFarmLaborRuleService.AddBusinessSyncMessage(farmLabor, new SyncFarmLaborMessageParameters
                                    {
                                        MessageId = "Core.Third.FarmLabor.Message.GenericFarmLaborSyncMessage",
                                        ErrorKind = BusinessErrorKindsPV.Sync.FarmLaborRef.UsedOnOhterFarmGroupFarmLabor
                                    }, null, businessResult);
                                }
                            }

                            // Reloads the target copies of every redirected id and adds them to
                            // the records sent back.
                            if (farmLaborFilter.SyncFilter.IdsToLoad != null && farmLaborFilter.SyncFilter.IdsToLoad.Any())
                            {
                                checkFarmLaborsBusinessResult = new BusinessResult();

                                // The action is saved and cleared for the load, then restored, and
                                // LoadingMode goes to FarmGroup and back to All. Later code
                                // therefore sees the context as it was before.
                                SyncAction syncAction = syncContext.SyncAction;

                                syncContext.SyncAction = SyncAction.None;

                                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.FarmGroup;

                                // An empty id list is passed; the ids to load travel in the
                                // filter's SyncFilter.IdsToLoad.
                                FarmLaborCollection farmLaborsInTarget = new FarmLaborDalService().LoadFarmLabors(farmLaborFilter, new List<Guid>(), checkFarmLaborsBusinessResult);

                                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.All;

                                syncContext.SyncAction = syncAction;

                                businessResult.Merge(checkFarmLaborsBusinessResult);

                                // Loaded copies are sent back only while no violation has stopped
                                // the result.
                                if (businessResult.IsSuccess && farmLaborsInTarget != null && farmLaborsInTarget.Any())
                                {
                                    farmLaborsToSendBack.AddRange(farmLaborsInTarget);
                                }
                            }
                        }
                    }
                }
            }

            #endregion

            #region Ajout / modifications

            // Address details are dropped from the info levels before saving.
            farmLaborFilter.FarmLaborInfoLevels = FarmLaborInfoLevels.Definition | FarmLaborInfoLevels.Infos;

            // Adds are saved before updates. The update save runs only if the add save left the
            // result successful.
            if (businessResult.IsSuccess && farmLaborsToAdd.Any())
            {
                BusinessResult saveBusinessResult = new BusinessResult();
                farmLaborDalService.AddFarmLabors(farmLaborFilter, farmLaborsToAdd, saveBusinessResult);
                businessResult.Merge(saveBusinessResult);
            }
            if (businessResult.IsSuccess && farmLaborsToUpdate.Any())
            {
                // UpdateFarmLabors returns its own result, which is merged directly.
                businessResult.Merge(farmLaborDalService.UpdateFarmLabors(farmLaborFilter, farmLaborsToUpdate));
            }

            #endregion

            // EntitiesToUpdate carries the target copies and unicity-corrected records.
            // EntityIdsToDelete carries the ids rejected by the linked-data checks.
            updateDataResult.EntitiesToUpdate = farmLaborsToSendBack;
            updateDataResult.EntityIdsToDelete = deletedFarmLaborIdsNotToApply;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts reflect the filtered lists even when a save was skipped because the result
            // had failed. The delete count excludes ids whose deletion was refused as in use.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = farmLaborsToAdd.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = farmLaborsToUpdate.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = farmLaborIdsToDelete.Count;

            return updateDataResult;
        }


        /// <summary>
        /// Returns the farm group filter queries for PV.FarmLabor keyed by sync version, as built
        /// by SyncHelper with its flag set to false.
        /// </summary>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.FarmLabor", false);
        }

        #endregion
    }
}
