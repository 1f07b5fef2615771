/*
 * Reads and applies crop variety changes for synchronization. LoadData reads added, updated and
 * deleted varieties by calling the same loader three times, switching the SyncAction on the shared
 * static SyncSqlQueryService.CurrentSyncContext before each call, and stops once a pass reports
 * violations. UpdateData applies incoming changes in a fixed order. It deletes first and sends
 * back varieties that could not be deleted because they are still in use. It turns added ids that
 * already exist into updates, maps added varieties onto recognized existing ones and clears
 * duplicate codes, then writes updates, adds and id merges. Both methods set the shared context
 * before any data call.
 */
namespace Lanlavik.PV.Core.List.Crop
{
    #region using

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;

    using Lanlavik.Data;
    #endregion

    public class SyncVarietyService : SyncServiceBase, ISyncVarietyService
    {
        /// <summary>
        /// Out values stay null for passes that do not run, so a violation in the add pass leaves
        /// updatedEntities and deletedEntityIds null. The context passed in is returned carrying
        /// the last added, updated and deleted ids.
        /// </summary>
        public override SyncContext LoadData(SyncContext syncContext,
                                             out IEnumerable addedEntities,
                                             out IEnumerable updatedEntities,
                                             out IEnumerable deletedEntityIds,
                                             out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            VarietyCollection deletedVarieties = null;
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();
            SyncFilter syncFilter = syncContext.Parameters;
            // One filter serves all three passes; only the SyncAction on the shared context
            // changes between them.
            syncFilter.LoadAspect = true;
            VarietyFilter varietyFilter = new VarietyFilter
            {
                FilterInfoLevels = FilterInfoLevels.All,
                SyncFilter = syncFilter,
            };
            // The loader is given no context argument and works from this static property, so it
            // must be set before the first load.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
            addedEntities = new CropDalService().LoadVarieties(varietyFilter, connect: null, businessResult: businessResult);
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            // A violation from the add pass skips the update and delete passes; the same check
            // after the update pass guards the delete pass.
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                updatedEntities = new CropDalService().LoadVarieties(varietyFilter, connect: null, businessResult: businessResult);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                deletedVarieties = new CropDalService().LoadVarieties(varietyFilter, connect: null, businessResult: businessResult);
                // Select is deferred, so the ids are projected from deletedVarieties each time the
                // caller enumerates them.
                deletedEntityIds = deletedVarieties.Select(variety => variety.Id);
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            return syncContext;
        }

        /// <summary>
        /// The context and the three change sets must not be null; switchedEntityIds is only
        /// checked with IsNotNullOrEmpty. EntitiesToAdd returns varieties the sender must get back,
        /// EntitiesToUpdate returns varieties whose code was cleared, and EntityIdsToSwitch maps
        /// incoming ids to recognized existing ids.
        /// </summary>
        public override UpdateDataResult UpdateData(SyncContext syncContext,
                                                     IEnumerable addedEntities,
                                                     IEnumerable updatedEntities,
                                                     IEnumerable deletedEntityIds,
                                                     Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new BusinessResult();
            // Deletion gets its own result so "in use" violations can be read and dropped before
            // anything reaches businessResult.
            BusinessResult resultDelete = new BusinessResult();
            BusinessResult resultSwitch = new BusinessResult();
            BusinessResult resultRule = new BusinessResult();

            UpdateDataResult result = new UpdateDataResult();

            VarietyCollection addedVarieties = new VarietyCollection(addedEntities.Cast<Variety>());
            VarietyCollection updatedVarieties = new VarietyCollection(updatedEntities.Cast<Variety>());
            // Cast throws InvalidCastException if an id is not a boxed Guid.
            List<Guid> varietyIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();
            VarietyCollection updatedVarietiesToReturn = new VarietyCollection();
            VarietyCollection updatedVarietyCodeVarietiesToReturn = new VarietyCollection();
            Dictionary<object, object> varietyIdsToSwitch = new Dictionary<object, object>();
            VarietyFilter varietyFilter = new VarietyFilter { FilterInfoLevels = FilterInfoLevels.All, };
            VarietyFilter recreateVarietyFilter;

            CropDalService cropDalService = new CropDalService();
            CommonRule commonRule = new CommonRule();
            CommonRuleService commonRuleService = new CommonRuleService();
            CropRuleService cropRuleService = new CropRuleService();
            SyncVarietyRuleService syncVarietyRuleService = new SyncVarietyRuleService();

            List<Guid> varietyIdsToRecreate = new List<Guid>();
            List<Guid> existingVarietyIds = new List<Guid>();
            // Filled from switchedEntityIds, keeping only entries whose value is not null.
            Dictionary<Guid, Guid> varietyIdsToSwitchToMerge = new Dictionary<Guid, Guid>();

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Reset to None just before the method returns.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

            if (varietyIdsToDelete.IsNotNullOrEmpty())
            {
                // The DAL gets a copy, so the later RemoveAll on varietyIdsToDelete works on a
                // separate list.
                cropDalService.DeleteVarieties(new List<Guid>(varietyIdsToDelete), varietyFilter,
                                               connect: null, businessResult: resultDelete);
                // Only violations other than UsingError reach businessResult. If every violation
                // is UsingError, nothing is merged, the call still counts as successful and
                // resultDelete keeps those entries for the next step. Example: deleting A and B
                // where B is still referenced leaves one UsingError for B, so B is later reloaded
                // instead of failing the sync.
                if (resultDelete.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null &&
                    resultDelete.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count > 0)
                {
                    resultDelete.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
                    businessResult.Merge(resultDelete);
                }
            }

            // All later steps run only when deletion produced no other violations.
            if (businessResult.IsSuccess)
            {
                //Les variétés qui ne sont pas supprimées en cascade mais leur suppression est imposible 
                //Il s'agit soit de assolementTemporel associé soit à des mouvements associé
                varietyIdsToRecreate = commonRule.GetViolatedEntityIds(resultDelete, "Id",
                                                                       BusinessErrorKindsPV.EntityRef.UsingError);

                // Varieties that could not be deleted are reloaded with every aspect property and
                // returned through EntitiesToAdd, so the sender gets them back.
                if (varietyIdsToRecreate != null && varietyIdsToRecreate.Any())
                {
                    // Restored to NormalMode once the reload finishes.
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.GetAllEntityAspectProperty;
                    recreateVarietyFilter = new VarietyFilter
                    {
                        SyncFilter =
                            new SyncFilter
                            {
                                IdsToLoad = varietyIdsToRecreate,
                                LoadAspect = true
                            },
                        FilterInfoLevels = FilterInfoLevels.All
                    };

                    // A new result is used because resultDelete still holds the UsingError
                    // entries, which would otherwise be merged as failures.
                    resultDelete = new BusinessResult();
                    updatedVarietiesToReturn.AddRange(cropDalService.LoadVarieties(recreateVarietyFilter, connect: null, businessResult: resultDelete));
                    businessResult.Merge(resultDelete);
                    if (varietyIdsToDelete.IsNotNullOrEmpty())
                    {
                        // This lowers DeletedEntitiesCount. With ids {A, B} where B is in use, the
                        // count is 1.
                        varietyIdsToDelete.RemoveAll(undeletedVarietyId => varietyIdsToRecreate.Contains(undeletedVarietyId));
                    }

                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.NormalMode;
                }

                // Added ids already present in PV.Variety are treated as updates. With added {X,
                // Y} where X exists, X moves to updatedVarieties and only Y is still added.
                if (addedVarieties != null && addedVarieties.Count > 0)
                {
                    existingVarietyIds =
                        commonRuleService.GetExistingIds<Guid>(
                            addedVarieties.Select(item => item.Id).ToList(), "PV.Variety", "VarietyId", null, resultRule);
                    businessResult.Merge(resultRule);

                    if (!resultRule.HasViolations())
                    { 
                        if (existingVarietyIds != null && existingVarietyIds.Any())
                        {
                            updatedVarieties.AddRange(
                                addedVarieties.Where(item => existingVarietyIds.Contains(item.Id)));
                            addedVarieties.RemoveAll(item => existingVarietyIds.Contains(item.Id));
                        }
                    }
                }

                // Recognition, code uniqueness and the FertiCalc check run only for data that is
                // not Mobile.
                if (syncContext.DataKind != DataKinds.Mobile)
                {
                    // Skipped while conflicted data is being updated.
                    if (!syncContext.IsUpdatingConflictedData && addedVarieties != null && addedVarieties.Any())
                    {
                        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.GetAllEntityAspectProperty;
                        recreateVarietyFilter = new VarietyFilter
                            {
                                FilterInfoLevels = FilterInfoLevels.All,
                                SyncFilter = new SyncFilter { LoadAspect = true, }
                            };

                        foreach (Variety varietyToAdd in addedVarieties)
                        {
                            recreateVarietyFilter.NationalId = varietyToAdd.NationalId;
                            recreateVarietyFilter.Name = varietyToAdd.Name;
                            // Only varieties with a non-empty name and a non-empty national id are
                            // matched. The filter object is reused, and its name and national id
                            // are overwritten on each pass.
                            if (!String.IsNullOrEmpty(recreateVarietyFilter.Name) && recreateVarietyFilter.NationalId.HasValue &&
                                recreateVarietyFilter.NationalId != Guid.Empty)
                            {
                                resultRule = new BusinessResult();
                                Variety recognizedVariety = CropHelperService.GetRecognizedVariety(varietyToAdd, null, recreateVarietyFilter, resultRule);
                                businessResult.Merge(resultRule);
                                if (recognizedVariety != null)
                                {
                                    // The incoming id is mapped to the existing variety's id, and
                                    // the existing variety is sent back to the sender.
                                    varietyIdsToSwitch.Add(varietyToAdd.Id, recognizedVariety.Id);
                                    updatedVarietiesToReturn.Add(recognizedVariety);
                                }
                            }
                        }

                        // Removal happens after the loop because removing from addedVarieties
                        // while it is being enumerated would break the foreach.
                        foreach (object oldId in varietyIdsToSwitch.Keys)
                        {
                            addedVarieties.RemoveAll(item => item.Id == (Guid) oldId);
                        }

                        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.NormalMode;
                    }

                    if (!syncContext.IsUpdatingConflictedData)
                    {
                        resultRule = new BusinessResult();
                        // Added varieties whose Code breaks uniqueness keep their data but lose
                        // the code.
                        cropRuleService.CheckVarietyCodeUnicity(addedVarieties, resultRule);
                        List<Guid> addedVarietyIdsToSetCodeToNull = commonRule.GetViolatedEntityIds(resultRule, "Id", BusinessErrorKindsPV.FieldRef.Unicity);
                        businessResult.Merge(resultRule);

                        if (addedVarietyIdsToSetCodeToNull.Any())
                        {
                            foreach (Guid varietyId in addedVarietyIdsToSetCodeToNull)
                            {
                                Variety item = addedVarieties.Find(addedVariety => addedVariety.Id == varietyId);
                                // A variety whose code was cleared is moved to the end of the
                                // collection, returned through EntitiesToUpdate, and has a sync
                                // message recorded in businessResult.
                                if (item != null) item.Code = null;
                                addedVarieties.RemoveAll(addedVariety => addedVariety.Id == varietyId);
                                addedVarieties.Add(item);
                                updatedVarietyCodeVarietiesToReturn.Add(item);
                                syncVarietyRuleService.AddBusinessSyncMessage(
                                    item,
                                    new SyncVarietyMessageParameters
                                        {
                                            MessageId = "Core.List.Crop.Message.SyncVarietyMessage",
                                            ErrorKind =
                                                BusinessErrorKindsPV.Sync.VarietyRef.DeletedExistingVarietyCode
                                        }, connect: null, businessResult: businessResult);
                            }
                        }

                        resultRule = new BusinessResult();
                        // updatedVarieties now also holds the added ids moved over because they
                        // already existed, so they are checked here too.
                        cropRuleService.CheckVarietyCodeUnicity(updatedVarieties, resultRule);
                        List<Guid> updatedVarietyIdsToSetCodeToNull = commonRule.GetViolatedEntityIds(resultRule, "Id",
                                                                           BusinessErrorKindsPV.FieldRef.Unicity);
                        businessResult.Merge(resultRule);

                        if (updatedVarietyIdsToSetCodeToNull.Any())
                        {
                            foreach (Guid varietyId in updatedVarietyIdsToSetCodeToNull)
                            {
                                Variety item = updatedVarieties.Find(updatedVariety => updatedVariety.Id == varietyId);
                                if(item!=null)item.Code = null;
                                updatedVarieties.RemoveAll(updatedVariety => updatedVariety.Id == varietyId);
                                updatedVarieties.Add(item);
                                updatedVarietyCodeVarietiesToReturn.Add(item);
                                syncVarietyRuleService.AddBusinessSyncMessage(
                                    item,
                                    new SyncVarietyMessageParameters
                                        {
                                            MessageId = "Core.List.Crop.Message.SyncVarietyMessage",
                                            ErrorKind =
                                                BusinessErrorKindsPV.Sync.VarietyRef
                                                                    .DeletedExistingVarietyCode
                                        }, connect: null, businessResult: businessResult);
                            }
                        }
                    }

                    // This iterates the original updatedEntities argument, not updatedVarieties,
                    // so varieties moved over from the added set are not checked. Each element is
                    // cast to Variety.
                    foreach (Variety updatedVariety in updatedEntities)
                    {
                        resultRule = cropRuleService.CheckFertiCalcNeedForVariety(updatedVariety);
                        businessResult.Merge(resultRule);
                    }
                }

                // The writes run in order (update, add, merge), and each runs only while nothing
                // has failed so far.
                if (businessResult.IsSuccess && updatedVarieties.IsNotNullOrEmpty())
                {
                    BusinessResult resultUpdate = new BusinessResult();
                    cropDalService.UpdateVarieties(updatedVarieties, varietyFilter, connect: null, businessResult: resultUpdate);
                    businessResult.Merge(resultUpdate);
                }

                if (businessResult.IsSuccess && addedVarieties.IsNotNullOrEmpty())
                {
                    varietyFilter = new VarietyFilter
                        {
                            FilterInfoLevels = FilterInfoLevels.All
                        };

                    // Added varieties whose id is a kept id in switchedEntityIds go into
                    // NoCheckedHarvestIds on the add filter.
                    if (switchedEntityIds.IsNotNullOrEmpty() && switchedEntityIds.Any())
                    {
                        //CR31 - Ajout des variétés des item switché
                        varietyFilter.NoCheckedHarvestIds = new HashSet<Guid>(addedVarieties.Where(item => switchedEntityIds.Values.Contains(item.Id)).Select(item => item.Id));
                    }

                    BusinessResult resultAdd = new BusinessResult();
                    cropDalService.AddVarieties(addedVarieties, varietyFilter, false, null, resultAdd);
                    businessResult.Merge(resultAdd);
                }

                // Every old id with a non-null target is merged into its target by
                // SwitchVarieties, and then the old ids are deleted. The (Guid) casts throw if a
                // key or value is not a Guid.
                if (businessResult.IsSuccess && switchedEntityIds.IsNotNullOrEmpty())
                {
                    foreach (object oldId in switchedEntityIds.Keys)
                    {
                        object key;
                        switchedEntityIds.TryGetValue(oldId, out key);
                        if (key != null)
                        {
                            varietyIdsToSwitchToMerge.Add((Guid) oldId, (Guid) key);
                        }
                    }

                    cropDalService.SwitchVarieties(varietyIdsToSwitchToMerge, resultSwitch);

                    varietyFilter = new VarietyFilter();
                    varietyFilter.FilterInfoLevels = FilterInfoLevels.All;

                    // Violations from this delete go straight into businessResult.
                    cropDalService.DeleteVarieties(varietyIdsToSwitchToMerge.Keys.ToList(), varietyFilter, connect: null, businessResult: businessResult);
                }
            }

            // EntitiesToAdd holds recreated and recognized varieties, not the varieties that were
            // added here.
            result.EntitiesToAdd = updatedVarietiesToReturn;

            result.EntitiesToUpdate = updatedVarietyCodeVarietiesToReturn;
            result.EntityIdsToSwitch = varietyIdsToSwitch;
            // The counts come from the final lists, whether or not the writes ran. Example: with
            // three added varieties where one already exists and one is recognized,
            // AddedEntitiesCount is 1.
            result.SynchronizedElementsInfos = new SynchronizedElementsInfos
                {
                    AddedEntitiesCount = addedVarieties.Count,
                    DeletedEntitiesCount = varietyIdsToDelete.Count,
                    UpdatedEntitiesCount = updatedVarieties.Count,
                };

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;
            return result;
        }

    }
}
