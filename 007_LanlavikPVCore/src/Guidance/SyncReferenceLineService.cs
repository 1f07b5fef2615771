/*
 * Synchronizes reference lines between a sync run and the PV database. LoadData fills the added,
 * updated and deleted outputs in three load passes that reuse the same filter and call, changing
 * only SyncAction on the context held by the static SyncSqlQueryService. UpdateData applies these
 * sets in a fixed order: it deletes first, moves added lines that already exist into the update
 * list, and drops lines whose linked-data check raises warnings. It then updates and adds lines,
 * with the caller kind switched to the synchronization user for the duration. The static helpers
 * supply the per-version filter queries and the SQL join that ties reference lines to their plot
 * and farm.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// ReferenceLine synchro service class
    /// </summary>
    public class SyncReferenceLineService : SyncServiceBase, ISyncReferenceLineService
    {
        #region Merge Synchro
        /// <summary>
        /// Loads PV data using the given Sync Context.
        /// </summary>
        /// <param name="syncContext">The synchronization context that contains information about the synchronization type</param>
        /// <param name="addedEntities">The entities added since last synchro</param>
        /// <param name="updatedEntities">The entities Updated since last synchro</param>
        /// <param name="deletedEntityIds">The Entities ids to Delete since last synchro</param>
        /// <param name="businessResult">Result of processing</param>
        /// <returns>Sync Context</returns>
        public override SyncContext LoadData(SyncContext syncContext,
            out IEnumerable addedEntities,
            out IEnumerable updatedEntities,
            out IEnumerable deletedEntityIds,
            out BusinessResult businessResult)
        {
            // The outputs start as empty collections, so a pass that is skipped leaves an empty
            // result rather than an unassigned one.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ReferenceLineDalService referenceLineDalService = new ReferenceLineDalService();
            ReferenceLineFilter referenceLineFilter = new ReferenceLineFilter();

            addedEntities = new ReferenceLineCollection();
            updatedEntities = new ReferenceLineCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            // The filter carries workplace/session security and the context's sync parameters; it
            // is shared by all three passes below.
            referenceLineFilter.FilterInfoLevels = FilterInfoLevels.FilterWorkplacesSessionSecurity;
            referenceLineFilter.SyncFilter = syncContext.Parameters;

            referenceLineFilter.ReferenceLineAttachment = ReferenceLineAttachment.None;
            // The context is published on the static query service before loading; from here on,
            // the passes differ only in the SyncAction set on it.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            #region Load ReferenceLines
            // Each pass runs only when the context holds a last entity id for that action; a null
            // id skips the pass.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
                BusinessResult<ReferenceLineCollection> businessResultReferenceLine = referenceLineDalService.LoadReferenceLines(LoadingLevel.CompleteProperties, null, referenceLineFilter);
                addedEntities = businessResultReferenceLine.Value;
                businessResult.Merge(businessResultReferenceLine);
            }

            // Later passes run only while every earlier merged result is a success; after a
            // failure, the remaining outputs stay empty and syncContext is still returned.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                BusinessResult<ReferenceLineCollection> businessResultReferenceLine = referenceLineDalService.LoadReferenceLines(LoadingLevel.CompleteProperties, null, referenceLineFilter);
                updatedEntities = businessResultReferenceLine.Value;
                businessResult.Merge(businessResultReferenceLine);
            }

            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                BusinessResult<ReferenceLineCollection> businessResultReferenceLine = referenceLineDalService.LoadReferenceLines(LoadingLevel.CompleteProperties, null, referenceLineFilter);
                ReferenceLineCollection deletedReferenceLines = businessResultReferenceLine.Value;
                // Only the ids of deleted lines are handed back, so three loaded lines become a
                // list of three Guids.
                deletedEntityIds = deletedReferenceLines.Select(item => item.Id).ToList();
                businessResult.Merge(businessResultReferenceLine);
            }
            #endregion

            // The same context instance is returned, with SyncAction left at the value of the last
            // pass that ran.
            return syncContext;
        }

        /// <summary>
        /// Update ReferenceLines by using given parameters.
        /// </summary>
        /// <param name="syncContext">The synchronization context that contains information about the synchronization type</param>
        /// <param name="addedEntities">The entities added since last synchro</param>
        /// <param name="updatedEntities">The entities Updated since last synchro</param>
        /// <param name="deletedEntityIds">The Entities ids to Delete since last synchro</param>
        /// <param name="businessResult">Result of processing</param>
        /// <returns>Number of PV elements Synchronized</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext,
            IEnumerable addedEntities,
            IEnumerable updatedEntities,
            IEnumerable deletedEntityIds,
            Dictionary<object, object> switchedEntityIds,
            out BusinessResult businessResult)
        {
            // All four inputs must be non-null, but they may be empty.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateDataResult = new UpdateDataResult();
            // The inputs are copied into new typed lists that the helpers below mutate; Cast
            // throws if an element is not a ReferenceLine (or a Guid for the ids).
            ReferenceLineCollection referenceLinesToAdd = new ReferenceLineCollection(addedEntities.Cast<ReferenceLine>().ToList());
            ReferenceLineCollection referenceLinesToUpdate = new ReferenceLineCollection(updatedEntities.Cast<ReferenceLine>().ToList());
            ReferenceLineCollection referenceLinesToMap = new ReferenceLineCollection();
            List<Guid> referenceLineIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();
            List<Guid> referenceLineIdsMapToDelete = new List<Guid>();
            ReferenceLineFilter referenceLineFilter = new ReferenceLineFilter();
            ReferenceLineDalService referenceLineDalService = new ReferenceLineDalService();
            businessResult = new BusinessResult();
            BusinessResult result;

            // Initialize filter
            referenceLineFilter.FilterInfoLevels = FilterInfoLevels.FilterWorkplacesSessionSecurity;
            // Unlike LoadData, the filter gets a fresh SyncFilter with an empty IdsToLoad list
            // rather than the context's parameters.
            referenceLineFilter.SyncFilter = new SyncFilter();
            referenceLineFilter.SyncFilter.IdsToLoad = new List<Guid>();
            referenceLineFilter.RespectThreshold = true;
            // Initialize synchro context
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            //Set to SynchronizationProcessUser
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.SynchronizationProcessUser;

            //Deal with referenceLines to delete
            if ((businessResult.IsSuccess) && (EnumerableHelper.IsNotNullOrEmpty(referenceLineIdsToDelete)))
            {
                // Deletions run before the add/update checks.
                result = DeleteItems(referenceLineIdsToDelete, referenceLineFilter);
                businessResult.Merge(result);
            }

            //Check the referenceLines to add
            result = CheckExistingItems(referenceLinesToAdd, referenceLinesToUpdate);
            businessResult.Merge(result);

            // Lines whose linked-data check gives a warning are removed from both lists, and their
            // ids are collected in referenceLineIdsMapToDelete.
            result = CheckLinkedData(referenceLinesToAdd, referenceLinesToUpdate, referenceLineIdsMapToDelete);
            businessResult.Merge(result);

            //Deal with referenceLines to update : they will be already filtered
            if (Enumerable.Any(referenceLineFilter.SyncFilter.IdsToLoad))
            {
                result = UpdateItems(referenceLinesToMap, referenceLineFilter, syncContext);
                businessResult.Merge(result);
            }

            //Update items : only the ones to update
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(referenceLinesToUpdate))
            {
                businessResult.Merge(referenceLineDalService.UpdateReferenceLines(referenceLineFilter, referenceLinesToUpdate, new List<PVMapObject>(), Guid.Empty));
            }

            //Create items
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(referenceLinesToAdd))
            {
                businessResult.Merge(referenceLineDalService.AddReferenceLines(referenceLineFilter, referenceLinesToAdd, new List<PVMapObject>(), Guid.Empty, false, null));
            }

            // The caller kind is reset here, so it is Default again before the counts are built.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;

            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts are taken after the helpers moved and removed items: an added line that
            // already existed counts as updated. The deleted count is the caller's id count, e.g.
            // 5 ids of which 2 no longer exist still report 5. Counts are filled in even when a
            // step failed; the failure is carried only by businessResult.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = referenceLinesToAdd.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = referenceLineIdsToDelete.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = referenceLinesToUpdate.Count;
            return updateDataResult;
        }

        /// <summary>
        /// Deletes the items.
        /// </summary>
        /// <param name="deletedReferenceLineIds">The deleted reference line ids.</param>
        /// <param name="referenceLineFilter">The reference line filter.</param>
        /// <returns></returns>
        /// <remarks>
        /// <br>Name: Delete items</br>
        /// </remarks>
        private static BusinessResult DeleteItems(List<Guid> deletedReferenceLineIds, ReferenceLineFilter referenceLineFilter)
        {
            BusinessResult resultToMerge;
            BusinessResult result = new BusinessResult();

            // Check existing ids
            BusinessResult businessResult = new BusinessResult();
            // Ids with no row in PV.ReferenceLine are dropped, so only existing rows are deleted;
            // reassigning the parameter leaves the caller's list unchanged.
            deletedReferenceLineIds = new CommonRuleService().GetExistingIds<Guid>(deletedReferenceLineIds, "PV.ReferenceLine", "Id", null, businessResult);
            result.Merge(businessResult);

            // The delete runs only if the existence lookup succeeded.
            if (result.IsSuccess)
            {
                resultToMerge = new ReferenceLineDalService().DeleteReferenceLines(referenceLineFilter, null, deletedReferenceLineIds, DeleteReferenceLinesMode.ReferenceLineIds, null);
                result.Merge(resultToMerge);
            }
            return result;
        }

        /// <summary>
        /// Checks the existing items.
        /// </summary>
        /// <param name="addedReferenceLines">The added reference line.</param>
        /// <param name="updatedReferenceLines">The updated reference line.</param>
        /// <returns></returns>
        private static BusinessResult CheckExistingItems(ReferenceLineCollection addedReferenceLines, ReferenceLineCollection updatedReferenceLines)
        {
            BusinessResult result = new BusinessResult();
            List<Guid> existingReferenceLineIds = null;
            BusinessResult businessResult;
            // Only the added lines are checked against the database; the update list is taken as
            // is.
            List<Guid> referenceLineIds = addedReferenceLines.Select(item => item.Id).ToList();

            //Get existing ReferenceLine
            if (referenceLineIds != null && referenceLineIds.Any())
            {
                businessResult = new BusinessResult();
                // The lookup runs only when there is at least one id, so an empty add list leaves
                // existingReferenceLineIds null and nothing is moved.
                existingReferenceLineIds = new CommonRuleService().GetExistingIds<Guid>(referenceLineIds, "PV.ReferenceLine", "Id", null, businessResult);
                result.Merge(businessResult);
            }

            //Transfer the already existing (notModified referenceLine when synchro has been cancelled for example) ReferenceLine to the elements to update
            if (result.IsSuccess && (existingReferenceLineIds != null) && existingReferenceLineIds.Any())
            {
                // AddRange must come before RemoveAll or the moved lines would be lost. E.g. added
                // {A,B,C} with A and C existing: updated gains A and C, and added keeps only B.
                updatedReferenceLines.AddRange(addedReferenceLines.Where(item => existingReferenceLineIds.Contains(item.Id)));
                addedReferenceLines.RemoveAll(item => existingReferenceLineIds.Contains(item.Id));
            }

            return result;
        }

        /// <summary>
        /// Checks the linked data.
        /// </summary>
        /// <param name="addedReferenceLines">The added reference line.</param>
        /// <param name="updatedReferenceLines">The updated reference line.</param>
        /// <returns></returns>
        private static BusinessResult CheckLinkedData(ReferenceLineCollection addedReferenceLines, ReferenceLineCollection updatedReferenceLines, List<Guid> referenceLineIdsToDelete)
        {
            BusinessResult businessResult = new BusinessResult();

            ReferenceLineRuleService referenceLineServiceRule = new ReferenceLineRuleService();
            // Each list is checked separately and both results are merged, so errors and warnings
            // from either reach the caller.
            BusinessResult businessResultLink = referenceLineServiceRule.CheckLinkedData(addedReferenceLines);
            businessResult.Merge(businessResultLink);
            businessResultLink = referenceLineServiceRule.CheckLinkedData(updatedReferenceLines);
            businessResult.Merge(businessResultLink);

            // Warnings do not make the result fail, but each one removes its line from processing.
            if (businessResult.AllWarnings() != null && businessResult.AllWarnings().Any())
            {
                foreach (BusinessViolation warning in businessResult.AllWarnings())
                {
                    // Each warning's EntityRefKey must hold a Guid under "Id"; the cast throws
                    // otherwise.
                    Guid referenceLineId = (Guid)warning.EntityRefKey["Id"];
                    if (addedReferenceLines != null && addedReferenceLines.Any())
                    {
                        // An id present in both lists is removed from each and recorded twice. A
                        // second warning for an already removed id finds nothing and adds nothing.
                        if (addedReferenceLines.Select(item => item.Id).Contains(referenceLineId))
                        {
                            referenceLineIdsToDelete.Add(referenceLineId);
                            addedReferenceLines.RemoveAll(item => item.Id == referenceLineId);
                        }
                    }

                    if (updatedReferenceLines != null && updatedReferenceLines.Any())
                    {
                        if (updatedReferenceLines.Select(item => item.Id).Contains(referenceLineId))
                        {
                            referenceLineIdsToDelete.Add(referenceLineId);
                            updatedReferenceLines.RemoveAll(item => item.Id == referenceLineId);
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Updates the items.
        /// </summary>
        /// <param name="referenceLinesToUpdate">The reference line to update.</param>
        /// <param name="referenceLineFilter">The reference line filter.</param>
        /// <param name="syncContext">The synchronization context.</param>
        /// <returns></returns>
        /// <remarks>
        /// <br>Name: Update items</br>
        /// </remarks>
        private static BusinessResult UpdateItems(ReferenceLineCollection referenceLinesToUpdate, ReferenceLineFilter referenceLineFilter, SyncContext syncContext)
        {
            BusinessResult result = new BusinessResult();
            BusinessResult<ReferenceLineCollection> businessResultReferenceLines;

            // Set SyncAction to None that the synchro filter does not load ReferenceLine to synchronize
            SyncAction syncAction = syncContext.SyncAction;
            syncContext.SyncAction = SyncAction.None;
            // DataLoading mode applies only to this load and is reset to Default afterwards, even
            // when the load fails.
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.DataLoading;
            businessResultReferenceLines = new ReferenceLineDalService().LoadReferenceLines(LoadingLevel.CompleteProperties, null, referenceLineFilter);
            ReferenceLineCollection loadedReferenceLines = businessResultReferenceLines.Value;
            result.Merge(businessResultReferenceLines);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Default;
            // Restore SyncAction
            syncContext.SyncAction = syncAction;
            // If the load fails or returns nothing, the given list is left unchanged.
            if (result.IsSuccess && loadedReferenceLines != null && loadedReferenceLines.Any())
            {
                // Remove already exist ReferenceLine
                referenceLinesToUpdate.RemoveAll(item => loadedReferenceLines.Select(item1 => item1.Id).Contains(item.Id));
                // Update with the ReferenceLine from the database
                referenceLinesToUpdate.AddRange(loadedReferenceLines);
            }

            return result;
        }
        #endregion

        #region Static helpers
        /// <summary>
        /// Adds the filter CT table.
        /// </summary>
        /// <param name="syncContext">The synchronization context.</param>
        /// <returns></returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Builds the filter queries per sync version from the farm-group query that the DAL
            // uses for loading.
            return SyncHelper.GetFilterQueries(syncContext, ReferenceLineDalService.GetFarmGroupQueryForLoading());
        }


        /// <summary>
        /// Inner join for ReferenceLine and the plot, the farm 
        /// </summary>
        /// <param name="syncContext">the syncContext</param>
        /// <returns>the join part</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // The plot join matches on Id and DomainId, and the farm join on FarmId and DomainId,
            // so the inner joins exclude lines whose plot or farm is missing in the same domain.
            return " INNER JOIN PV.Plot ON (PV.Plot.Id = PV.ReferenceLine.PlotId AND PV.Plot.DomainId = PV.ReferenceLine.DomainId)" +
                               "\r\n                               INNER JOIN PV.Farm ON (PV.Plot.FarmId = PV.Farm.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId)";
        }
        #endregion
    }
}
