/*
 * Synchronises AverageLivestock rows. LoadData reads added, updated and deleted rows with the same
 * filter, changing only the SyncAction on the context it shares with SyncSqlQueryService.
 * UpdateData applies an incoming batch in a fixed order: deletes first, then it reclassifies added
 * rows that already exist, drops rows that fail the linked-data check, handles updated rows
 * missing from the target, and removes target rows that collide on uniqueness. Adds and updates
 * are written last. The static AddJoinCTTable and AddFilterCTTable supply the SQL join to PV.Farm
 * and the farm-group filter queries for change tracking.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock{
    /// <summary>
    /// Implements AverageLivestock entity synchronisation.
    /// </summary>
    public class SyncAverageLivestockService : SyncServiceBase, ISyncAverageLivestockService{

        #region overrides #region LoadData

        /// <summary>
        /// Each of the three loads runs only while no violation has been merged, so one failing
        /// stage leaves its out value and every later out value null. Callers must treat null as
        /// "not loaded", not as "nothing changed".
        /// </summary>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult){
            //check parameters
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            AverageLivestockCollection deletedAverageLivestocks = null;
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;

            businessResult = new BusinessResult();

            AverageLivestockFilter filter = new AverageLivestockFilter();
            // The sync parameters ride on the filter. The Added, Updated or Deleted choice does
            // not; it comes from the shared context set just below.
            filter.SyncFilter = syncContext.Parameters;
            filter.FilterInfoLevels = BusinessFilter.FilterInfoLevels.Messages;
            filter.DefaultFilterSettings = new DefaultFilterSettings();
            filter.AverageLivestockInfoLevel = AverageLivestockInfoLevel.CommonRefs;

            // SyncSqlQueryService reads its current context statically, so it must be assigned
            // before any DAL load that builds sync SQL.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;
            BusinessResult<LoadAverageLivestockResult> loadResult = new AverageLivestockDalService().LoadAverageLivestocks(filter);
            businessResult.Merge(loadResult);
            if (!businessResult.HasViolations()){
                addedEntities = loadResult.Value.AverageLivestocks;
                // Records how far the added scan reached on syncContext so the next sync can
                // resume after it.
                syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
            }

            if (!businessResult.HasViolations()){
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
                // The same filter object is reused; only the SyncAction on the shared context
                // distinguishes this query from the added one.
                loadResult = new AverageLivestockDalService().LoadAverageLivestocks(filter);
                businessResult.Merge(loadResult);
                if (!businessResult.HasViolations()){
                    updatedEntities = loadResult.Value.AverageLivestocks;
                    syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
                }
            }

            if (!businessResult.HasViolations()){
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;
                loadResult = new AverageLivestockDalService().LoadAverageLivestocks(filter);
                businessResult.Merge(loadResult);
                if (!businessResult.HasViolations()){
                    deletedAverageLivestocks = loadResult.Value.AverageLivestocks;
                    if (deletedAverageLivestocks != null){
                        // Only the ids of deleted rows are sent out. The Select is deferred, so
                        // the ids are read when the caller enumerates them. A null collection
                        // leaves deletedEntityIds null.
                        deletedEntityIds = deletedAverageLivestocks.Select(averageLivestock => averageLivestock.Id);
                    }
                    syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
                }
            }

            return syncContext;
        }
        #endregion
        #region UpdateData

        /// <summary>
        /// Unlike LoadData's outputs, all three incoming collections must be non-null here, though
        /// they may be empty.
        /// </summary>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult){
            //check parameters
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult result = new UpdateDataResult();
            businessResult = new BusinessResult();

            AverageLivestockFilter filter = new AverageLivestockFilter();
            filter.AverageLivestockInfoLevel = AverageLivestockInfoLevel.CommonRefs;
            filter.SyncFilter = syncContext.Parameters;
            filter.FilterInfoLevels = BusinessFilter.FilterInfoLevels.Messages;

            // Cast throws InvalidCastException if an element is not an AverageLivestock, or in the
            // id list below, not a boxed Guid. ToList materialises each sequence so the later
            // RemoveAll and AddRange calls work on lists.
            var e = addedEntities.Cast<Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock>();
            AverageLivestockCollection addedAverageLivestocks = new AverageLivestockCollection(e.ToList());
            var enumerable = updatedEntities.Cast<Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock>();
            AverageLivestockCollection updatedAverageLivestocks = new AverageLivestockCollection(enumerable.ToList());
            var castResult = deletedEntityIds.Cast<Guid>();
            var deletedAverageLivestockIds = castResult.ToList();
            List<Guid> deletedAddedIds = null;
            List<Guid> existingIdsAdded = null;
            List<Guid> unexistingIds = null;
            List<Guid> deletedConflictingIds = new List<Guid>();

            // Despite its name, this list holds the ids of the incoming added rows. It is used to
            // detect which of them already exist on the target.
            deletedAddedIds = addedAverageLivestocks.Select(averageLivestock => averageLivestock.Id).ToList();

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            if (businessResult.IsSuccess && deletedAverageLivestockIds.Any())
            {
				// Deletes run before any add or update. A copy of the id list is passed, so
				// deletedAverageLivestockIds keeps its original count for the statistics at the
				// end.
				new AverageLivestockDalService().DeleteAverageLivestocks(filter, new List<Guid>(deletedAverageLivestockIds), businessResult );
			}

             //Check deletedAddedIds duplicate and move it from addedAverageLivestocks to updatedAverageLivestocks
            if (businessResult.IsSuccess && deletedAddedIds != null && deletedAddedIds.Any())
            {
                // Asks which of the added ids are already present in PV.AverageLivestock.Id. Those
                // rows cannot be inserted again and are handled as updates.
                existingIdsAdded = new CommonRuleService().GetExistingIds<Guid>(deletedAddedIds, "PV.AverageLivestock", "Id", null, businessResult);
            }
            if (existingIdsAdded != null && existingIdsAdded.Any())
            {
                // Copy first, then remove; reversing the two lines would lose the rows. Example:
                // added rows A and B where A exists: updated gains A and added keeps only B.
                updatedAverageLivestocks.AddRange(addedAverageLivestocks.Where(item => existingIdsAdded.Contains(item.Id)));
                addedAverageLivestocks.RemoveAll(item => existingIdsAdded.Contains(item.Id));
            }

            BusinessResult checkingResult = new BusinessResult();
            // Each violation must carry a Guid under EntityRefKey "Id", otherwise the cast throws.
            // The rejected row's id is collected for deletion and the row is removed from the
            // batch. The write steps below run only while businessResult.IsSuccess holds, so
            // violations merged here can stop them.
            new AverageLivestockRuleService().CheckLinkedData(updatedAverageLivestocks, checkingResult);
            if (checkingResult.HasViolations())
            {
                businessResult.Merge(checkingResult);
                foreach (BusinessViolation violation in checkingResult.AllViolations())
                {
                    deletedConflictingIds.Add((Guid)violation.EntityRefKey["Id"]);
                    updatedAverageLivestocks.RemoveAll(averageLivestock => averageLivestock.Id == (Guid)violation.EntityRefKey["Id"]);
                }
            }
            checkingResult = new BusinessResult();
            // The same check and removal are applied to the added rows, after the reclassification
            // above, so a moved row is checked only once, as an update.
            new AverageLivestockRuleService().CheckLinkedData(addedAverageLivestocks, checkingResult);
            if (checkingResult.HasViolations())
            {
                businessResult.Merge(checkingResult);
                foreach (BusinessViolation violation in checkingResult.AllViolations())
                {
                    deletedConflictingIds.Add((Guid)violation.EntityRefKey["Id"]);
                    addedAverageLivestocks.RemoveAll(averageLivestock => averageLivestock.Id == (Guid)violation.EntityRefKey["Id"]);
                }
            }
            #region To process 'Take AS Is' or 'Take AS Was' import only
            if (!syncContext.IsUpdatingConflictedData)
            {
                // Updated rows whose id is not on the target are reported with the DeletedModified
                // kind and dropped from the update list, so no update is attempted for a row that
                // is absent.
                unexistingIds = new CommonRuleService().GetUnexistingIds<Guid>(updatedAverageLivestocks.Select(item => item.Id).ToList(), "PV.AverageLivestock", "Id", null, businessResult);
                if (businessResult.IsSuccess && unexistingIds != null && unexistingIds.Any())
                {
                    result.EntityIdsToDelete = unexistingIds;
                    foreach (Guid unexistingAverageLivestockId in unexistingIds)
                    {
                        Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock unexistingAverageLivestock = updatedAverageLivestocks.First(item => item.Id == unexistingAverageLivestockId);
                        new SyncAverageLivestockRuleService().AddBusinessSyncMessage(unexistingAverageLivestock, new SyncAverageLivestockMessageParameters() { MessageId = "Core.Fertilizing.AverageLivestock.Message.ShortAverageLivestockSyncMessage", ErrorKind = Data.BusinessErrorKindsPV.Sync.CommonRef.DeletedModified }, null, businessResult);
                    }
                    updatedAverageLivestocks.RemoveAll(item => unexistingIds.Contains(item.Id));
                }
                // Built after all removals, so rows rejected above are not checked for uniqueness.
                AverageLivestockCollection allData = new AverageLivestockCollection();
                allData.AddRange(addedAverageLivestocks);
                allData.AddRange(updatedAverageLivestocks);
                foreach (var averageLivestock in allData)
                {
                    var checkResult = new BusinessResult();
                    // A row that breaks uniqueness makes every other existing target row with the same
                    // farm, harvest year and animal category get deleted and reported, so the
                    // incoming row can be written in their place.
                    new AverageLivestockRuleService().CheckAverageLivestockUnicity(averageLivestock, checkResult);
                    if (!checkResult.IsSuccess)
                    {
                        checkResult = new BusinessResult();
                        
                        // syncContext is the same object SyncSqlQueryService holds since the
                        // assignment above, so this switches the shared context to All for the
                        // load below. It stays All for the remaining DAL calls.
                        syncContext.SyncAction = SyncAction.All;
                        AverageLivestockFilter globalFilter = new AverageLivestockFilter();
                        globalFilter.SyncFilter = syncContext.Parameters;
                        globalFilter.FilterInfoLevels = BusinessFilter.FilterInfoLevels.Messages;
                        List<Guid> unexistingIds2 = new List<Guid>();
                        BusinessResult<LoadAverageLivestockResult> loadResult = new AverageLivestockDalService().LoadAverageLivestocks(globalFilter);
                        checkResult.Merge(loadResult);
                        if (checkResult.IsSuccess && loadResult.Value != null && loadResult.Value.AverageLivestocks.IsNotNullOrEmpty())
                        {
                            // Selects other rows sharing the farm, harvest year and animal
                            // category, excluding the incoming row's own id so a row being updated
                            // in place is not deleted. Example: incoming X with (F, Y, C) and
                            // target rows X and Z with (F, Y, C) gives the list {Z}.
                            var source = loadResult.Value.AverageLivestocks.Where(c => c.Id != averageLivestock.Id
                                                                                         && c.FarmId == averageLivestock.FarmId 
                                                                                         && c.HarvestYearId == averageLivestock.HarvestYearId
                                                                                         && c.AnimalCategoryId == averageLivestock.AnimalCategoryId);
                            unexistingIds2.AddRange(source.Select(entity => entity.Id));
                            AverageLivestockDalService dalService = new AverageLivestockDalService();
                            dalService.DeleteAverageLivestocks(filter, unexistingIds2, checkResult);
                            if (unexistingIds2.Count > 0)
                            {
                                deletedConflictingIds.AddRange(unexistingIds2);
                            }
                        }
                        // Violations from the load or the delete reach businessResult here and can
                        // block the writes below.
                        businessResult.Merge(checkResult);
                    }
                }
            }
            #endregion

            // Adds are written before updates, and each step runs only if everything before it
            // succeeded. Each step uses its own result, which is then merged.
            if (businessResult.IsSuccess && addedAverageLivestocks.Any())
            {
                var addResult = new BusinessResult();
                new AverageLivestockDalService().AddAverageLivestocks(filter, new AverageLivestockCollection(addedAverageLivestocks), null, addResult);
                businessResult.Merge(addResult);
            }
            if (businessResult.IsSuccess && updatedAverageLivestocks.Any())
            {
                var updateResult = new BusinessResult();
                new AverageLivestockDalService().UpdateAverageLivestocks(filter, new AverageLivestockCollection(updatedAverageLivestocks), updateResult);
                businessResult.Merge(updateResult);
            }

            // The ids reported for deletion are those rejected by the linked-data check plus the
            // rows removed for uniqueness; the earlier unexistingIds assignment is not kept.
            result.EntityIdsToDelete = deletedConflictingIds;
            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            result.SynchronizedElementsInfos.AddedEntitiesCount = addedAverageLivestocks.Count;
            // Counts the deletion ids received, not rows confirmed deleted, while the added and
            // updated counts reflect the lists after all removals.
            result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedAverageLivestockIds.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedAverageLivestocks.Count;

            return result;
        }
        #endregion #endregion
        #region generated #region AddJoinCTTable

        /// <summary>
        /// Joins on both FarmId and DomainId so the change-tracking query can reach PV.Farm
        /// columns, which the farm-group filter from AddFilterCTTable refers to.
        /// </summary>
        public static string AddJoinCTTable(SyncContext syncContext){
            return @"   INNER JOIN PV.Farm ON (PV.AverageLivestock.FarmId = PV.Farm.FarmId AND PV.AverageLivestock.DomainId = PV.Farm.DomainId)";
        }
        #endregion
        #region AddFilterCTTable

        /// <summary>
        /// Delegates to SyncHelper for one filter SQL fragment per SyncVersion, built against the
        /// PV.Farm table.
        /// </summary>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext){
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
        #endregion #endregion
    }
}
