/*
 * Synchronizes advice records of the directive or forecast kind between the database and sync
 * peers. LoadData gathers the added, updated and deleted advices by running one advice query per
 * sync action, switching the action on the query service's shared sync context before each query.
 * UpdateData applies incoming changes in a fixed order: deletions first, then added advices that
 * already exist are moved to the updates, linked data is checked, rows with the same logical key
 * are removed, and finally inserts and updates run. The two static helpers supply the SQL join and
 * the per-version filter clauses that restrict change-tracking queries to the farm group and to
 * the advice kind.
 */
namespace Lanlavik.PV.Core.Advice
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Advice;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;
    using Lanlavik.PV.Common.Mobility;
    using System.Globalization;

    /// <summary>
    /// This is the implementation of the service.
    /// </summary>
    public class SyncAdviceService : SyncServiceBase, ISyncAdviceService
    {
        #region ISyncService Members

        /// <summary>
        /// Load data.
        /// </summary>
        /// <param name="syncContext">Parameters.</param>
        /// <param name="addedEntities">Data inserted.</param>
        /// <param name="updatedEntities">Data updated.</param>
        /// <param name="deletedEntityIds">Data deleted.</param>
        /// <param name="businessResult">Result.</param>
        /// <returns>Context of synchronisation.</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            AdviceCollection adviceIdCollection = null;
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();
            // One filter is shared by all three loads below, so the concept and device settings
            // applied next affect the add, update and delete queries alike.
            AdviceFilter filter = new AdviceFilter()
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.AdviceDetailInfoLevel,
                DefaultFilterSettings = new DefaultFilterSettings()
            };

            // A directive concept asks for species-level detail, while a forecast concept only
            // sets the kind; any other concept leaves the filter's kind and info level at their
            // defaults.
            if (syncContext.SyncConcept == SyncConcept.PVAdviceDirective)
            {
                filter.AdviceInfoLevel = AdviceInfoLevel.SpeciesInfo;
                filter.AdviceKind = AdviceKind.Directive;
            }
            else if(syncContext.SyncConcept == SyncConcept.PVAdviceForecast)
            {
                filter.AdviceKind = AdviceKind.Forecast;
            } 

            // This runs after the concept check, so a device filter's info level replaces the
            // SpeciesInfo level set for directives.
            if (syncContext.Parameters is DeviceSyncFilter)
            {
                filter.AdviceInfoLevel = (syncContext.Parameters as DeviceSyncFilter).AdviceInfoLevel;
            }

            // The three LoadAdvices calls pass the same filter and differ only in the SyncAction
            // set on this shared context, so the action must be set before each call.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Add.
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
            BusinessResult<AdviceCollection> adviceIdCollectionResult = AdviceDalService.LoadAdvices(filter);

            businessResult.Merge(adviceIdCollectionResult);
            addedEntities = adviceIdCollectionResult.Value;
            // The last added id is read back from the query service's context after the load,
            // which may have moved it forward.
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            // Update.
            if (!businessResult.HasViolations())
            {
                // This step runs only when the add load raised no violations; if it is skipped,
                // updatedEntities stays null.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                adviceIdCollectionResult = AdviceDalService.LoadAdvices(filter);

                businessResult.Merge(adviceIdCollectionResult);
                updatedEntities = adviceIdCollectionResult.Value;
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            // Delete.
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                adviceIdCollectionResult = AdviceDalService.LoadAdvices(filter);

                businessResult.Merge(adviceIdCollectionResult);
                adviceIdCollection = adviceIdCollectionResult.Value;
                // Select is deferred, so the ids are produced only when the caller enumerates
                // deletedEntityIds.
                deletedEntityIds = adviceIdCollection.Select(advice => advice.Id);
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            // The same context instance that was passed in is returned, now carrying the last
            // added, updated and deleted ids.
            return syncContext;
        }

        /// <summary>
        /// Update data.
        /// </summary>
        /// <param name="syncContext">Parameters.</param>
        /// <param name="addedEntities">Data inserted.</param>
        /// <param name="updatedEntities">Data updated.</param>
        /// <param name="deletedEntityIds">Data deleted.</param>
        /// <param name="switchedEntityIds">Data switched.</param>
        /// <param name="businessResult">Result.</param>
        /// <returns>IDs to delete.</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            CommonRule commonRule = new CommonRule();
            CommonRuleService commonRuleService = new CommonRuleService();
            UpdateDataResult updateDataResult = new UpdateDataResult();
            businessResult = new BusinessResult();

            AdviceFilter filter = new AdviceFilter()
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.AdviceDetailInfoLevel,
                DefaultFilterSettings = new DefaultFilterSettings()
            };

            // Unlike LoadData, only the info level is set here and the advice kind is left
            // unchanged.
            if (syncContext.SyncConcept == SyncConcept.PVAdviceDirective)
            {
                filter.AdviceInfoLevel = AdviceInfoLevel.SpeciesInfo;
            }

            // Cast throws an InvalidCastException as soon as an element is not an Advice (or, for
            // the deleted ids, not a Guid).
            AdviceCollection addedAdvices = new AdviceCollection(addedEntities.Cast<Advice>().ToList());
            AdviceCollection updatedAdvices = new AdviceCollection(updatedEntities.Cast<Advice>().ToList());
            List<Guid> deletedAdviceIds = deletedEntityIds.Cast<Guid>().ToList();

            List<Guid> adviceIdsToDelete = new List<Guid>();
            List<Guid> existingAdviceIds = new List<Guid>();
            BusinessResult dataBusinessResult = new BusinessResult();
            BusinessResult sameLogicalKeyDataResult = new BusinessResult();

            // The caller kind and the sync context are set on shared state before any data-access
            // call that follows.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.StandardSyncService;
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            if (businessResult.IsSuccess && deletedAdviceIds.Any())
            {
                // Incoming deletions run before any insert or update, so a delete and a re-add of
                // the same id in one batch end with the row present.
                businessResult.Merge(AdviceDalService.DeleteAdvices(filter, new List<Guid>(deletedAdviceIds), null, null));
            }

            if (businessResult.IsSuccess && addedAdvices.Any())
            {
                // Ids that already exist in PV.Advice are moved from the adds to the updates, so
                // no duplicate insert is attempted; for example, with added {A, B} where A exists,
                // the updates gain A and the adds keep only B.
                existingAdviceIds = commonRuleService.GetExistingIds(new List<Guid>(addedAdvices.Select(advice => advice.Id)), "PV.Advice", "Id", null, businessResult);

                if (existingAdviceIds.IsNotNullOrEmpty())
                {
                    updatedAdvices.AddRange(addedAdvices.Where(advice => existingAdviceIds.Contains(advice.Id)));
                    addedAdvices.RemoveAll(advice => existingAdviceIds.Contains(advice.Id));
                }
            }

            // Check linked data (updated)
            SyncAdviceRuleService.CheckLinkedData(updatedAdvices, dataBusinessResult);

            if (dataBusinessResult.HasViolations())
            {
                businessResult.Merge(dataBusinessResult);

                // Advices whose violation is of the DescriptionDataDeleted kind are removed from
                // the updates and collected so they can be returned to the caller in
                // EntityIdsToDelete.
                foreach (Guid adviceId in commonRule.GetViolatedEntityIds(dataBusinessResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                {
                    // The Contains check keeps an id from being listed twice when both linked-data
                    // checks flag it.
                    if (!adviceIdsToDelete.Contains(adviceId))
                    {
                        adviceIdsToDelete.Add(adviceId);
                        updatedAdvices.RemoveAll(item => item.Id == adviceId);
                    }
                }
            }

            // Check linked data (added)
            SyncAdviceRuleService.CheckLinkedData(addedAdvices, sameLogicalKeyDataResult);

            if (sameLogicalKeyDataResult.HasViolations())
            {
                businessResult.Merge(sameLogicalKeyDataResult);

                foreach (Guid adviceId in commonRule.GetViolatedEntityIds(sameLogicalKeyDataResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                {
                    if (!adviceIdsToDelete.Contains(adviceId))
                    {
                        adviceIdsToDelete.Add(adviceId);
                        addedAdvices.RemoveAll(item => item.Id == adviceId);
                    }
                }
            }

            // Delete data with the same key from the database.
            if (businessResult.IsSuccess && addedAdvices.Any())
            {
                // For each remaining added advice, a stored row with the same logical key is
                // looked up; those rows are deleted before the insert so the new advice takes
                // their place.
                Guid existingAdviceId;
                List<Guid> sameLogicalKeyAdviceIds = new List<Guid>();

                foreach (Advice addedAdvice in addedAdvices)
                {
                    // The lookup reports into businessResult, so a failure here stops the deletion
                    // through the IsSuccess check below.
                    existingAdviceId = AdviceRuleService.GetExistingAdvice(addedAdvice, businessResult);

                    // A null or empty Guid means no stored advice shares this advice's logical
                    // key.
                    if (!GuidHelper.IsNullOrEmpty(existingAdviceId))
                    {
                        sameLogicalKeyAdviceIds.Add(existingAdviceId);
                    }
                }

                if (businessResult.IsSuccess && sameLogicalKeyAdviceIds.Any())
                {
                    businessResult.Merge(AdviceDalService.DeleteAdvices(filter, sameLogicalKeyAdviceIds, null, null));
                }
            }

            // Save data in the database.
            if (businessResult.IsSuccess && addedAdvices.Any())
            {
                BusinessResult localBusinessResult = new BusinessResult();

                // AddAdvices reports into a local result that is then merged, so its outcome
                // decides whether the update step runs.
                AdviceDalService.AddAdvices(filter, addedAdvices, localBusinessResult);
                businessResult.Merge(localBusinessResult);
            }

            if (businessResult.IsSuccess && updatedAdvices.Any())
            {
                BusinessResult localBusinessResult = new BusinessResult();

                AdviceDalService.UpdateAdvices(filter, updatedAdvices, localBusinessResult);
                businessResult.Merge(localBusinessResult);
            }

            // The counts are taken from the lists after the reclassification and removals, and
            // they are filled in even when a failed step skipped the saves; the deleted count
            // covers only the incoming deletions, not the rows removed for a shared logical key.
            updateDataResult.EntityIdsToDelete = adviceIdsToDelete;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedAdvices.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedAdvices.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedAdviceIds.Count;

            return updateDataResult;
        }
        #endregion

        /// <summary>
        /// Add necessary join to filter linked data.
        /// </summary>
        /// <param name="syncContext">Sync context.</param>
        /// <returns>Sql query.</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // Add the join needed to filter related datas.
            return @"   INNER JOIN PV.Farm ON (PV.Advice.FarmId = PV.Farm.FarmId AND PV.Advice.DomainId = PV.Farm.DomainId)";
        }

        /// <summary>
        /// Add a where clause to Change Tracking table content.
        /// </summary>
        /// <param name="syncContext">Sync context.</param>
        /// <returns>Sql filter by sync version.</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Apply farm group filter.
            Dictionary<SyncVersion, string> sqlFilterQuerries = SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);

            // Specific advice kind filter.
            int adviceKind = syncContext.SyncConcept == SyncConcept.PVAdviceDirective ? (int)AdviceKind.Directive : (int)AdviceKind.Forecast;
            
            // Every version in LastVersions must have an entry in the dictionary, because the
            // indexer throws a KeyNotFoundException for a missing key; any concept other than
            // directive filters on the forecast kind.
            foreach (SyncVersion version in syncContext.LastVersions)
            {
                // The invariant culture keeps the integer kind in the SQL text formatted the same
                // way whatever the thread culture.
                sqlFilterQuerries[version] += string.Format(CultureInfo.InvariantCulture, " AND PV.Advice.AdviceKindId = {0} ", adviceKind);
            }

            return sqlFilterQuerries;
        }
    }
}
