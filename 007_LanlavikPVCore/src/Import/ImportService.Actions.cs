/*
 * Imports average livestock entries, harvests and actions into the database one entity at a time.
 * Each entity gets its own BusinessResult, which is merged into an overall result, and entities
 * that really persisted are counted or listed. Average livestock entries are first completed from
 * their animal category, then pass rule checks, a unicity check and the add or update. An update
 * that fails with a not-exist error is retried as an add. Harvests go through a chain of checks
 * that stops at the first violation. Actions are tagged with an origin, added, or completed from
 * their database copies and recomputed before updating, and AfterImportActions then saves tracker
 * notifications and sends push notifications.
 */
#region Includes

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Notification;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common.Action.Tracker;
using Lanlavik.PV.Core.Action.Tracker;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.AverageLivestock;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.Progiciel.Data;
using Newtonsoft.Json;

#endregion

namespace Lanlavik.PV.Core.Import
{
    using Harvest = Lanlavik.PV.Common.Harvest.Harvest;
    /// <summary>
    /// Class for import services
    /// </summary>
    public partial class ImportService : ServiceBase, IImportService
    {
        /// <summary>
        /// Update values from <paramref name="averageLivestock"/>
        /// </summary>
        /// <param name="averageLivestock">the average livestock to update</param>
        /// <returns><c>BusinessResult</c></returns>
        private static BusinessResult UpdateAverageLivestock(AverageLivestock averageLivestock)
        {
            // Loads only the category this entry refers to, with its dependency tree, so its
            // nutrient values can be copied onto the entry.
            LookupAnimalCategoryFilter filterAnimal =
                new LookupAnimalCategoryFilter
                {
                    LoadingLevel = LoadingLevel.DependencyTree,
                    IdsToLoad = new HashSet<Guid> { averageLivestock.AnimalCategoryId },
                    DataKinds = DataKinds.Core
                };
            BusinessResult br;
            // br is the load's own result. FirstOrDefault yields null when no category matches the
            // id, and the method then returns before copying any field.
            LookupAnimalCategory animalCategory = new LoadListService().LoadAnimalCategories(filterAnimal, out br).FirstOrDefault();
            if (animalCategory == null)
            {
                // The error is attached to the AnimalCategoryId property of the entry, so the
                // import log points at the reference that could not be resolved.
                br.AddError(() => averageLivestock.AnimalCategoryId, BusinessErrorKindsPV.EntityRef.NotExistError, "Common.Message.ErrorEntityNotExist");
                return br;
            }

            // For LivestockKindId 4 the attendance time must be exactly 12, or an error is added.
            if (animalCategory.LivestockKindId == 4 && averageLivestock.AttendanceTime != 12)
            {
                // Adding this error does not stop the method: the presence split and the nutrient
                // values below are still filled in, and the caller sees the error in the merged
                // result.
                br.AddError(() => averageLivestock.AttendanceTime, BusinessErrorKindsPV.EntityRef.SavingError, "Core.Import.WizardImportForm.LogInvalidAttendanceTime", averageLivestock.AttendanceTime);
            }

            // Building presence is what remains of the attendance time after meadow presence. For
            // example, 12 and 5 give 7. Nothing clamps the value, so a meadow presence above the
            // attendance time gives a negative number.
            averageLivestock.BuildingPresence = averageLivestock.AttendanceTime - averageLivestock.MeadowPresence;
            // A category without an N value gives 0 here. P, K and the NManageable settings are
            // copied as they stand, nulls included.
            averageLivestock.N = animalCategory.N ?? 0;
            averageLivestock.P = animalCategory.P;
            averageLivestock.K = animalCategory.K;
            averageLivestock.NManageable = animalCategory.NManageable;
            averageLivestock.IsNManageableUsed = animalCategory.IsNManageableUsed;
            averageLivestock.IsLocked = animalCategory.IsLocked;
            return br;
        }


        /// <summary>
        /// Add or update average livestocks
        /// </summary>
        /// <param name="addedEntities">the list of average livestock to send new datas</param>
        /// <param name="updatedEntities">the list of average livestock to update</param>
        /// <param name="reallyImported">Counter of entities really imported</param>
        /// <param name="reallyUpdated">Counter of entities really updated</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult ImportAverageLivestocks(List<AverageLivestock> addedEntities, List<AverageLivestock> updatedEntities, out int reallyImported, out int reallyUpdated)
        {
            // The counters start at zero, and a null or empty list is simply skipped.
            BusinessResult br = new BusinessResult();
            reallyImported = 0;
            reallyUpdated = 0;
            if (addedEntities != null && addedEntities.Count > 0)
            {
                foreach (AverageLivestock averageLivestock in addedEntities)
                {
                    // Each entry gets its own result and its own one-element collection. One
                    // entry's errors therefore never block the next, and all of them still reach
                    // br when merged.
                    BusinessResult brItem = new BusinessResult();
                    var averageLivestockCollection = new AverageLivestockCollection();
                    // The entry is completed from its category before the rule check, so the rules
                    // see the derived presence and nutrient values.
                    brItem.Merge(UpdateAverageLivestock(averageLivestock));
                    new AverageLivestockRule().CheckAverageLivestock(averageLivestock, brItem);
                    // Each stage runs only if the earlier ones left no error. The order is
                    // completion and rules, then the unicity check, then the database add.
                    if (brItem.IsSuccess)// if no errors
                    {
                        new AverageLivestockRuleService().CheckAverageLivestockUnicity(averageLivestock, brItem);
                        if (brItem.IsSuccess)// if no errors
                        {
                            averageLivestockCollection.Add(averageLivestock);
                            new AverageLivestockDalService().AddAverageLivestocks(new AverageLivestockFilter(), averageLivestockCollection, null, brItem);
                            if (brItem.IsSuccess)// if no errors
                            {
                                // Counted only when the database add itself leaves brItem
                                // successful.
                                reallyImported++;
                            }
                        }
                    }

                    br.Merge(brItem);
                }
            }

            if (updatedEntities != null && updatedEntities.Count > 0)
            {
                foreach (AverageLivestock averageLivestock in updatedEntities)
                {
                    BusinessResult brItem = new BusinessResult();
                    var averageLivestockCollection = new AverageLivestockCollection();
                    // Updates run through the same completion, rule and unicity pipeline as added
                    // entries.
                    brItem.Merge(UpdateAverageLivestock(averageLivestock));
                    new AverageLivestockRule().CheckAverageLivestock(averageLivestock, brItem);
                    if (brItem.IsSuccess)// if no errors
                    {
                        new AverageLivestockRuleService().CheckAverageLivestockUnicity(averageLivestock, brItem);
                        if (brItem.IsSuccess)// if no errors
                        {
                            averageLivestockCollection.Add(averageLivestock);
                            new AverageLivestockDalService().UpdateAverageLivestocks(new AverageLivestockFilter(), averageLivestockCollection, brItem);
                            if (brItem.IsSuccess)// if no errors
                            {
                                reallyUpdated++;
                            }
                            else
                            {
                                // When the update fails, the errors are scanned for one whose
                                // message equals the localized not-exist text. Such an entry is
                                // treated as absent from the database and added instead of
                                // updated.
                                BusinessViolationCollection brItemErrorsFound = brItem.AllErrors();
                                if (brItemErrorsFound.Any())
                                {
                                    if (
                                        brItemErrorsFound.FirstOrDefault(
                                            violation =>
                                            violation.Message ==
                                            ApplicationResources.Instance.GetString("Common.Message.ErrorEntityNotExist")) != null)
                                    {
                                        // Only the not-exist kind is cleared, so the fallback add
                                        // does not leave the entry reported as failed. Other error
                                        // kinds stay in brItem.
                                        brItem.Clear(BusinessErrorKindsPV.EntityRef.NotExistError);
                                        // A separate result measures the add alone. A successful
                                        // fallback add counts as imported, not as updated.
                                        BusinessResult brAdd = new BusinessResult();
                                        new AverageLivestockDalService().AddAverageLivestocks(new AverageLivestockFilter(), averageLivestockCollection, null, brAdd);

                                        if (!brAdd.HasViolations())
                                        {
                                            ++reallyImported;
                                        }
                                        br.Merge(brAdd);
                                    }
                                }
                            }
                        }
                    }

                    // brItem is merged after brAdd, so br holds both the remaining update errors
                    // and the add's outcome.
                    br.Merge(brItem);
                }
            }

            return br;
        }

        /// <summary>
        /// Zoom to load average livestock from ids
        /// </summary>
        /// <param name="averageLivestockIds">the collection of average livestock ids</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult<LoadAverageLivestockResult> LoadAverageLivestocks(HashSet<Guid> averageLivestockIds)
        {
            // The average livestocks are loaded by id with basic info and default filter settings.
            // The database result is returned directly.
            AverageLivestockFilter filter =
                new AverageLivestockFilter
                {
                    LoadingLevel = LoadingLevel.DependencyTree,
                    Ids = averageLivestockIds,
                    DefaultFilterSettings = new DefaultFilterSettings(),
                    AverageLivestockInfoLevel = AverageLivestockInfoLevel.BasicInfo,
                };
            return new AverageLivestockDalService().LoadAverageLivestocks(filter);
        }

        public BusinessResult ImportHarvests(List<Harvest> sendAdded, List<Harvest> sendUpdated, out int reallyImported)
        {
            // bigBr gathers every harvest's result. reallyImported counts only the harvests the
            // database add accepted without violations.
            BusinessResult bigBr = new BusinessResult();
            reallyImported = 0;
            BusinessResult br;

            // The rule service and the rule are created on first use and then reused for every
            // following harvest.
            HarvestRuleService harvestRuleService = null;
            HarvestRule harvestRule = null;

            if (sendAdded != null && sendAdded.Count > 0)
            {
                foreach (Harvest harvest in sendAdded)
                {
                    // A fresh result per harvest lets each check below test only this harvest's
                    // violations.
                    br = new BusinessResult();
                    var harvestCollection = new HarvestCollection { harvest };

                    // 1°) check if harvest with same description exists
                    if (harvestRuleService == null)
                    {
                        harvestRuleService = new HarvestRuleService();
                    }
                    harvestRuleService.CheckHarvestUnicity(harvest, false, null, br);

                    // Fonction éprouvé que pour Harvest de nature Pâture
                    if (!br.HasViolations() &&
                        harvest.HarvestDescription.HarvestKind == HarvestKinds.Pasture &&
                        harvest.HarvestDescription.BotanicalSpeciesId != 0)
                    {
                        // 2°) check harvest unit
                        harvestRuleService.CheckHarvestUnit(harvest, null, br);
                        // Fin Fonction éprouvé que pour Harvest de nature Pâture
                    }

                    // 3°) check if harvest used
                    if (!br.HasViolations())
                    {
                        // Looks up whether the harvest id is already in use. This runs only if
                        // unicity, plus the unit check for pasture harvests, passed.
                        harvestRuleService.CheckHarvestUsed(harvest.Id, null, br);
                    }

                    // 4°) check required fields
                    if (!br.HasViolations())
                    {
                        if (harvestRule == null)
                        {
                            harvestRule = new HarvestRule();
                        }
                        harvestRule.CheckRequiredFields(harvest, br);
                    }

                    // Everything is OK, continue the process
                    if (!br.HasViolations())
                    {
                        // Delete forbidden characters
                        HarvestRuleService.CheckForbiddenCharacters(harvest);


                        // When the harvest has no image, one is derived from its botanical
                        // species. The out parameter replaces br with GetImageId's result, which
                        // the add then writes into. Every earlier check had left br without
                        // violations.
                        if (harvestCollection[0].HarvestDescription.ImageId.IsNullOrEmpty())
                        {
                            harvestCollection[0].HarvestDescription.ImageId = GetImageId(harvestCollection[0].HarvestDescription.BotanicalSpeciesId, out br);
                        }

                        // harvestCollection[0] is the same harvest object that was checked and
                        // cleaned above.
                        HarvestDalService.AddHarvests(harvestCollection, new HarvestFilter(), null, br);
                        if (!br.HasViolations())
                        {
                            ++reallyImported;
                        }
                    }
                    bigBr.Merge(br);
                }
            }

            return bigBr;
        }

        /// <summary>
        /// Actions to do after import true actions in database
        /// </summary>
        /// <param name="actionIds">the collection of action which changes</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult AfterImportActions(List<Guid> actionIds)
        {
            // A single data access session covers loading the actions, saving the tracker
            // notifications and loading the Firebase ids.
            BusinessResult br = new BusinessResult();
            List<string> firebaseIds;
            using (DataAccessSession<SqlDataExceptionHandler<object>> das = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                // Only actions whose source is PlotView are loaded among the given ids, so actions
                // from other sources produce no notification.
                ActionCollection actions = new ActionDalService().LoadActionsWithDependencies(
                    actionIds,
                    LoadingLevel.DependencyTree,
                    PV.Common.Action.ActionInfoLevels.WithAllDependencies,
                    new ActionFilter { SourceIds = new List<short> { (short)Source.PlotView } },
                    das.Connection,
                    br);
                AddTrackerNotifications(actions, das.Connection, br);

                // Firebase ids are loaded for each distinct farm group of the loaded actions,
                // sharing the session's connection.
                firebaseIds = NotificationDalService.LoadFirebaseIds(actions.Select(item => item.ActionDescription.FarmGroupId).Distinct().ToList(), das.Connection, br);

                if (br.IsSuccess)
                {
                    // The session is completed only when all three steps above succeeded.
                    das.Complete();
                }
            }

            // firebaseIds is always assigned inside the using block. With no registered device,
            // nothing is sent.
            if (firebaseIds.Count == 0)
            {
                return br;
            }

            string title = ApplicationResources.Instance.GetString("Core.Action.Message.NotificationAptimizTitle");
            string message = ApplicationResources.Instance.GetString("Core.Action.Message.NotificationAptimizMessage");
            // The send is waited on synchronously through Result. It returns the ids whose
            // delivery failed, and those ids are then deleted outside the session, with a null
            // connection.
            var errorFirebaseIds = NotificationDalService.Send(SqlQueryService.GetCurrentDomainId(true).ToString(), firebaseIds, title, message, NotificationKinds.SendToMultipleUser).Result;
            if (errorFirebaseIds.Count != 0)
            {
                NotificationDalService.DeleteFirebaseIds(errorFirebaseIds, null, br);
            }
            return br;
        }

        private static void AddTrackerNotifications(IReadOnlyCollection<PV.Common.Action.Action> actions, ConnectBase conn, BusinessResult br)
        {
            // The tracker DAL shares the caller's connection and result, so its errors land in the
            // same BusinessResult.
            var trackerDal = new TrackerDal()
            {
                Connect = conn,
                BusinessResult = br,
            };

            // Maps each farm group to its user ids. ToDictionary throws if the DAL returns the
            // same farm group twice.
            var farmGroupUserIdRelation = trackerDal.GetUserIds(actions.Select(item => item.ActionDescription.FarmGroupId).Distinct().ToList()).ToDictionary(item => item.Item1, item => item.Item2);

            var actionTrackerNotifications = new List<ActionTrackerNotification>();
            // Actions are grouped by harvest year and farm group. A group whose farm group has no
            // user entry produces no notification.
            foreach (IGrouping<HarvestYearIdFarmGroupId, PV.Common.Action.Action> actionsGroup in actions.GroupBy(item => new HarvestYearIdFarmGroupId(item.ActionDescription.HarvestYearId, item.ActionDescription.FarmGroupId)))
            {
                farmGroupUserIdRelation.TryGetValue(actionsGroup.Key.FarmGroupId, out List<Guid> userIds);
                if (userIds == null)
                {
                    continue;
                }
                foreach (Guid userId in userIds)
                {
                    // One notification per user and group, carrying the group's oldest start. Each
                    // start is StartingDate plus StartTime minutes, with a missing StartTime
                    // counting as 0. For example, a date at 00:00 with StartTime 90 gives 01:30.
                    // StartingDate must be set.
                    actionTrackerNotifications.Add(new ActionTrackerNotification
                    {
                        HarvestYearId = actionsGroup.Key.HarvestYearId,
                        UserId = userId,
                        OldestActionDateUtc = actionsGroup.Min(item => item.ActionDescription.StartingDate.Value.AddMinutes(item.ActionDescription.StartTime ?? 0)),
                    });
                    // The value just built is converted with ToUniversalTime. That conversion
                    // treats Local and Unspecified kinds as local time.
                    actionTrackerNotifications[actionTrackerNotifications.Count - 1].OldestActionDateUtc =
                        actionTrackerNotifications[actionTrackerNotifications.Count - 1].OldestActionDateUtc
                                                                                       .ToUniversalTime();
                }
            }
            // All notifications are saved in one call, including when the list is empty.
            trackerDal.Save(actionTrackerNotifications);
        }

        private static BusinessResult<bool> IsPlannedTaskPVInstance(Guid taskPVInstanceId)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            // An instance counts as planned when its queue task exists and that task's TaskQueueId
            // equals the instance id itself. A failed lookup, a missing task or an empty queue id
            // all give false, and lookup errors are still merged.
            BusinessResult<TaskPVInstance> brTask = TaskPVDalService.GetQueueTask(taskPVInstanceId);
            result.Merge(brTask);
            if (brTask.IsSuccess
                && brTask.Value != null
                && !brTask.Value.TaskQueueId.IsNullOrEmpty())
            {
                result.Value = brTask.Value.TaskQueueId.Equals(taskPVInstanceId);
            }
            else
            {
                result.Value = false;
            }
            return result;
        }

        private static bool InitializeIsPlanned(List<PV.Common.Action.Action> sendAdded,
                                                List<PV.Common.Action.Action> sendUpdated,
                                                Guid taskPVInstanceId,
                                                BusinessResult businessResult)
        {
            // The task lookup is made only when there is something to add or update. Otherwise the
            // answer is false without any query.
            if ((!sendAdded.IsNullOrEmpty()
                 || !sendUpdated.IsNullOrEmpty()))
            {
                var result = IsPlannedTaskPVInstance(taskPVInstanceId);
                businessResult.Merge(result);
                return result.Value;
            }

            return false;
        }

        public BusinessResult ImportActions(List<PV.Common.Action.Action> sendAdded, List<PV.Common.Action.Action> sendUpdated, out List<Guid> reallyImported, bool needDeleteExistingActionSupports, Guid taskPVInstanceId)
        {
            BusinessResult bigBr = new BusinessResult();
            ActionDalService actionDalService = new ActionDalService();
            reallyImported = new List<Guid>();
            FertiService fertiService = new FertiService();

            // isPlanned decides how actions are stamped. Planned imports are marked as Staff
            // origin, others as User origin, and the second flag is its inverse.
            bool isPlanned = InitializeIsPlanned(sendAdded, sendUpdated, taskPVInstanceId, bigBr);

            if (sendAdded != null)
            {
                ActionRuleService.SetLastUserModification(sendAdded, !isPlanned, isPlanned ? ActionOrigins.Staff : ActionOrigins.User);
            }
            if (sendUpdated != null)
            {
                ActionRuleService.SetLastUserModification(sendUpdated, !isPlanned, isPlanned ? ActionOrigins.Staff : ActionOrigins.User);
            }

            // Add Actions
            if (!sendAdded.IsNullOrEmpty())
            {
                // AddActions returns the ids of the actions it really added, and they start the
                // reallyImported list.
                reallyImported.AddRange(AddActions(sendAdded, bigBr, actionDalService, fertiService));
            }


            // Update Actions
            if (sendUpdated.IsNullOrEmpty())
            {
                // Without updates the method ends here, after the adds.
                return bigBr;
            }

            BusinessResult br;
            // Gives the farm group stored in the database for each updated action id. The lookup
            // below indexes it directly, so every updated id must have an entry or a
            // KeyNotFoundException is thrown.
            Dictionary<Guid, Guid> bDDIdForAction = IEDalService.GetBDDIdForAction(sendUpdated.Select(item => item.Id).ToList()).Value;

            ActionCollection actionsBdd = new ActionCollection();
            BusinessResult brActionBdd = new BusinessResult();
            // Existing actions are loaded with all info levels so that incoming actions can be
            // completed from their stored supports and supplies.
            actionsBdd = actionDalService.LoadActionsWithDependencies(sendUpdated.Select(item => item.Id).ToList(), LoadingLevel.DependencyTree, PV.Common.Action.ActionInfoLevels.All, new ActionFilter(), null, brActionBdd);
            bigBr.Merge(brActionBdd);



            foreach (PV.Common.Action.Action actionToUpdate in sendUpdated)
            {
                // Supports are completed from the database copy only when the existing supports
                // are kept. When they are to be deleted, the incoming supports stand as sent.
                if (!needDeleteExistingActionSupports)
                {
                    CompleteActionSupport(actionToUpdate, actionsBdd);
                }
                CompleteActionSupportSupplyPersistence(actionToUpdate, actionsBdd);
                // As actions are matched by PlotView Ids, they're already in the base. So Update them
                // Check action
                CheckAction(actionToUpdate, out br);
                // CheckAction supplies a fresh br for this action. A failing check skips the
                // action after merging its violations.
                if (br.HasViolations())
                {
                    bigBr.Merge(br);
                    continue;
                }


                // An action whose incoming farm group differs from the stored one is refused. The
                // message names its starting date and operation, and the error is attached to the
                // ProdFactId property.
                if (bDDIdForAction[actionToUpdate.Id] != actionToUpdate.ActionDescription.FarmGroupId)
                {
                    br.EntitiesRef[actionToUpdate].PropertiesRef["ProdFactId"].Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation,
                        BusinessViolationLevel.Error,
                        "Core.Import.WizardImportForm.ActionFarmGroupNoSeem",
                        actionToUpdate.ActionDescription.StartingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToUpdate.ActionDescription.OperationId).Value);
                    bigBr.Merge(br);
                    continue;
                }

                ActionCollection toCompute = new ActionCollection { actionToUpdate };
                try
                {
                    // Fertilizing results are computed before the update. They are applied to the
                    // plot results only if the update succeeded and the action has supplies.
                    BusinessResult<ActionCollection> fertiPlotCollection = fertiService.CalcFertilizingActions(toCompute, null, null, false);
                    bigBr.Merge(fertiPlotCollection);
                    ActionFilter filter = new ActionFilter()
                    {
                        FilterInfoLevels = FilterInfoLevels.Description,
                        IsCompleteDelete = false,
                        IsUpdating = true,
                    };
                    actionDalService.UpdateActions(toCompute, PV.Common.Action.ActionInfoLevels.Description | PV.Common.Action.ActionInfoLevels.WithAllDependencies, filter, null, br, true);
                    bigBr.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(toCompute.Select(a => a.Id).ToHashSet()));

                    if (br.IsSuccess && !actionToUpdate.ActionSupplies.IsNullOrEmpty())
                    {
                        fertiService.UpdateActionPlotResults(fertiPlotCollection.Value,
                                                             actionToUpdate.ActionPlots.Select(a => a.SupportId).ToList(),
                                                             null, bigBr);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during computation or update is turned into violations in br.
                    // The loop then goes on with the next action.
                    ComputeImportActionException(ref br, actionToUpdate, ex);
                }

                // The drench volume is stored per unit of worked surface. For example, a volume of
                // 100 over plots of 2 and 3 gives 20. It is written only for a successful update
                // whose plots have a total surface other than zero.
                var workedSurfaceSum = actionToUpdate.ActionPlots.Select(item => item.WorkedSurface).Sum();
                if (br.IsSuccess && workedSurfaceSum != 0)
                {
                    IEDalService.UpdateDrenchVolume(actionToUpdate.Id, actionToUpdate.ActionDescription.DrenchVolume / workedSurfaceSum);
                }

                // The ids to add to reallyImported are derived from this action's result before it
                // is merged into the overall one.
                reallyImported.AddRange(ComputeActionUpdateMessageViolation(br, actionToUpdate));
                bigBr.Merge(br);
            }

            return bigBr;
        }

        private static bool CheckRecognitionIdUnicity(PV.Common.Action.Action actionToCheck)
        {
            // True when no two plots share an ActionSupportId. For example, ids a, b, a give 3
            // against 2 distinct, so false; an action without plots gives true.
            IEnumerable<Guid> actionSupportIds = actionToCheck.ActionPlots.Select(item => item.ActionSupportId);
            return actionSupportIds.Count() == actionSupportIds.ToHashSet().Count;
        }
    }
}
