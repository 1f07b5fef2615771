/*
 * Moves effluent stock records between a client and the server during synchronization. LoadData
 * reads what changed on the server in three passes (insert, update, delete). It selects each pass
 * by setting SyncAction on the static SyncSqlQueryService.CurrentSyncContext before calling the
 * same DAL load. UpdateData applies a client's changes in a fixed order: deletes first, then
 * re-sorting of adds into updates, then rule checks that can drop entities, and finally adds and
 * updates. It returns ids the client must delete, entities it must re-add, and counts. The two
 * static helpers supply the SQL join and farm-group filters that scope change-tracking queries by
 * farm.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
	using Fertilizing;
    using Rules;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Fertilizing.EffluentStock;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;

    /// <summary>
    /// Implements <see cref="ISyncServiceBase" /> methods for <see cref="Lanlavik.PV.Common.Fertilizing.EffluentStock.EffluentStock" />.
    /// </summary>
    public class SyncEffluentStockService : SyncServiceBase, ISyncEffluentStockService
	{
        /// <summary>
		/// Loads data when synchronizing.
		/// </summary>
		/// <param name="syncContext">The synchronize context</param>
		/// <param name="addedEntities">The entities to add</param>
		/// <param name="updatedEntities">The entities to update</param>
		/// <param name="deletedEntityIds">The ids of entities to delete</param>
		/// <param name="businessResult">The <see cref="BusinessResult" /> for error handling purpose</param>
		/// <returns>The updated <see cref="SyncContext" /></returns>
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities,
            out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // One DAL instance serves all three passes; only the shared context's SyncAction
            // changes between calls.
            var effluentStockDalService = new EffluentStockDalService();
            EffluentStockCollection deletedEffluentStocks = null;

            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;

            businessResult = new BusinessResult();
            EffluentStockFilter filter = new EffluentStockFilter
            {
                SyncFilter = syncContext.Parameters,
				FilterInfoLevels = FilterInfoLevels.Standard,
                DefaultFilterSettings = new Lanlavik.PV.Common.Settings.DefaultFilterSettings(),
            };

            // The DAL reads the static CurrentSyncContext, so it must be set before any load; its
            // SyncAction decides which change set the query returns.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Insert;
            addedEntities = effluentStockDalService.LoadEffluentStocks(filter, null, null, businessResult);
            // The DAL records the last id it reached on the shared context; copying it back lets
            // the caller resume from that point.
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            // Each later pass runs only if no violation was raised so far. On a failure the later
            // out parameters stay null.
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                updatedEntities = effluentStockDalService.LoadEffluentStocks(filter, null, null, businessResult);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                deletedEffluentStocks = effluentStockDalService.LoadEffluentStocks(filter, null, null, businessResult);

                // Deleted rows are reduced to their ids. Select is deferred, so the ids are
                // produced when the caller enumerates them.
                if (deletedEffluentStocks != null) //For deleted objects, we send only Ids in response
                {
                    deletedEntityIds = deletedEffluentStocks.Select(effluentStock => effluentStock.Id);
                }

                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            return syncContext;
        }

        /// <summary>
		/// Updates data when synchronizing.
		/// </summary>
		/// <param name="syncContext">The synchronize context</param>
		/// <param name="addedEntities">The entities to add</param>
		/// <param name="updatedEntities">The entities to update</param>
		/// <param name="deletedEntityIds">The ids of entities to delete</param>
		/// <param name="switchedEntityIds">The ids of entities that were forced to use server ids.</param>
		/// <param name="businessResult">The <see cref="BusinessResult" /> for error handling purpose</param>
		/// <returns>A <see cref="UpdateDataResult" /> instance containing ids of entities to delete and entities to add after a synchronization.</returns>
		/// <remarks>
		/// The following steps are done in this method :
		/// - effluent stocks data to add in database
		/// - effluent stocks data to update in database
		/// - incorrect data between NewIw and CulturePV will be deleted
		/// </remarks>
		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // All three entity collections must be non-null; empty collections are allowed and
            // skip the related steps.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            var commonService = new CommonRuleService();
            var effluentStockDalService = new EffluentStockDalService();
            var effluentStockRuleService = new EffluentStockRuleService();

            businessResult = new BusinessResult();
            EffluentStockFilter filter = new EffluentStockFilter
            {
                SyncFilter = syncContext.Parameters,
				FilterInfoLevels = FilterInfoLevels.Standard
            };
            UpdateDataResult updateData = new UpdateDataResult();
            // The incoming enumerables are copied into mutable collections, because entities are
            // moved between and removed from these lists below.
            var archivedAddedEffluentStocks = new EffluentStockCollection(addedEntities.Cast<EffluentStock>().ToList());
            var archivedUpdatedEffluentStocks = new EffluentStockCollection(updatedEntities.Cast<EffluentStock>().ToList());
            List<Guid> archivedDeletedEffluentStockIds = deletedEntityIds.Cast<Guid>().ToList();
            List<Guid> internalEffluentStockIds = null;
            List<Guid> existingIdsAdded = null;
            List<Guid> unexistingIds = null;
            List<System.Guid> archivedIdsToDelete = new List<Guid>();
            
            // Ids of the client's added entities are taken before any are moved to the update
            // list, to ask the database which already exist.
            internalEffluentStockIds = (archivedAddedEffluentStocks.Select(effluentStock => effluentStock.Id)).ToList();
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Deletions are applied first. They run against a local result, so a stock that is
            // still in use does not fail the whole update.
            if (businessResult.IsSuccess && archivedDeletedEffluentStockIds.Any())
            {
                var localBusinessResult = new BusinessResult();
                effluentStockDalService.DeleteEffluentStocks(filter, new List<Guid>(archivedDeletedEffluentStockIds), null, localBusinessResult);

                // Stocks refused because they are still used are reloaded and sent back as
                // EntitiesToAdd, so the client restores them instead of losing them.
                if (localBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError) != null && localBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                {
                    var studIdsToLoad = new List<Guid>();

                    foreach (var item in localBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                    {
                        studIdsToLoad.Add((Guid)item.EntityRefKey["Id"]);
                    }

                    // The load switches the context to Select and narrows its filter to the
                    // refused ids; these values stay on syncContext after this block.
                    syncContext.SyncAction = SyncAction.Select;
                    SyncFilter syncFilter = syncContext.Parameters;
                    syncFilter.IdsToLoad = studIdsToLoad;

                    var effluentStockFilterTmp = new EffluentStockFilter() { FilterInfoLevels = filter.FilterInfoLevels, SyncFilter = syncFilter };
                    var effluentStockToServer = new EffluentStockCollection();

                    foreach (var element in studIdsToLoad)
                    {
                        // Each refused stock is loaded by its id. Errors here go to the main
                        // businessResult, unlike the delete above.
                        effluentStockToServer.AddRange(effluentStockDalService.LoadEffluentStocks(effluentStockFilterTmp, element, null, businessResult));
                    }
                    updateData.EntitiesToAdd = effluentStockToServer;
                }
            }

            if (businessResult.IsSuccess && internalEffluentStockIds != null && internalEffluentStockIds.Any())
            {
                // Finds which "added" ids already exist in PV.EffluentStock, for example from an
                // earlier sync that did not complete.
                existingIdsAdded = commonService.GetExistingIds(internalEffluentStockIds, "PV.EffluentStock", "Id", null, businessResult);
            }

            if (existingIdsAdded != null && existingIdsAdded.Any())
            {
                // Such entities are treated as updates. For example, if 3 are added and 1 already
                // exists, 2 stay as adds and the update list gains 1.
                archivedUpdatedEffluentStocks.AddRange(archivedAddedEffluentStocks.Where(item => existingIdsAdded.Contains(item.Id)));
                archivedAddedEffluentStocks.RemoveAll(item => existingIdsAdded.Contains(item.Id));
            }

            // When conflicted data is being pushed, the existence, linked-data and unicity checks
            // below are skipped.
            if (!syncContext.IsUpdatingConflictedData)
            {
                // Updates whose ids no longer exist on the server get a DeletedModified sync
                // message and are dropped, not re-created.
                unexistingIds = commonService.GetUnexistingIds(archivedUpdatedEffluentStocks.Select(item => item.Id).ToList(), "PV.EffluentStock", "Id", null, businessResult);

                if (businessResult.IsSuccess && unexistingIds != null && unexistingIds.Any())
                {
                    foreach (var item in archivedUpdatedEffluentStocks.Where(item => unexistingIds.Contains(item.Id)))
                    {
                        effluentStockRuleService.SyncEffluentStockRuleService.AddBusinessSyncMessage(item, new SyncEffluentStockMessageParameters { MessageId = "Core.Fertilizing.EffluentStock.Message.DeletedModifiedSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified }, null, businessResult);
                    }
                    archivedUpdatedEffluentStocks.RemoveAll(item => unexistingIds.Contains(item.Id));
                }

                var businessResultTmp = new BusinessResult();
                // Updates that fail the linked-data check are merged into the result, removed from
                // the update list, and returned as ids the client must delete.
                effluentStockRuleService.CheckLinkedData(archivedUpdatedEffluentStocks, businessResultTmp);

                if (businessResultTmp.HasViolations())
                {
                    businessResult.Merge(businessResultTmp);

                    foreach (var item in businessResultTmp.AllViolations())
                    {
                        archivedIdsToDelete.Add((Guid)item.EntityRefKey["Id"]);
                        archivedUpdatedEffluentStocks.RemoveAll(effluentStock => effluentStock.Id == (Guid)item.EntityRefKey["Id"]);
                    }
                }

                businessResultTmp = new BusinessResult();
                // Adds get the same linked-data check and handling as the updates above.
                effluentStockRuleService.CheckLinkedData(archivedAddedEffluentStocks, businessResultTmp);

                if (businessResultTmp.HasViolations())
                {
                    businessResult.Merge(businessResultTmp);

                    foreach (var item in businessResultTmp.AllViolations())
                    {
                        archivedIdsToDelete.Add((Guid)item.EntityRefKey["Id"]);
                        archivedAddedEffluentStocks.RemoveAll(effluentStock => effluentStock.Id == (Guid)item.EntityRefKey["Id"]);
                    }
                }

                // The unicity check runs over the remaining adds and updates together.
                var entitiesTmpList = new List<EffluentStock>();
                entitiesTmpList.AddRange(archivedAddedEffluentStocks);
                entitiesTmpList.AddRange(archivedUpdatedEffluentStocks);

                foreach (var effluentStock in entitiesTmpList)
                {
                    var businessResultTmp2 = new BusinessResult();
                    effluentStockRuleService.CheckEffluentStockUnicity(effluentStock, businessResultTmp2);

                    // On a unicity failure, every stored stock visible to the sync filter with the
                    // same farm, harvest year and fertilizer is deleted. Those ids are also
                    // returned for deletion on the client.
                    if (!businessResultTmp2.IsSuccess)
                    {
                        businessResultTmp2 = new BusinessResult();

                        syncContext.SyncAction = SyncAction.Select;
                        var effluentStockFilter = new EffluentStockFilter() { SyncFilter = syncContext.Parameters, FilterInfoLevels = FilterInfoLevels.Standard };
                        var effluentStockIds = new List<Guid>();

                        var forDeleteEffluentStocks = effluentStockDalService.LoadEffluentStocks(effluentStockFilter, null, null, businessResultTmp2).Where(item => item.FarmId == effluentStock.FarmId && item.HarvestYearId == effluentStock.HarvestYearId && item.FertilizerId == effluentStock.FertilizerId);
                        effluentStockIds.AddRange(forDeleteEffluentStocks.Select(entity => entity.Id));
                        // Usage checking is turned off on the shared filter. It stays off for the
                        // rest of this call, including the add and update calls below.
                        filter.CheckUsedEffluentStocks = false;

                        effluentStockDalService.DeleteEffluentStocks(filter, effluentStockIds, null, businessResultTmp2);
                        if (effluentStockIds.Count > 0)
                            archivedIdsToDelete.AddRange(effluentStockIds);

                        businessResult.Merge(businessResultTmp2);
                    }
                }
            }

            // Adds and updates run only while businessResult.IsSuccess still holds after
            // everything merged above.
            if (businessResult.IsSuccess && archivedAddedEffluentStocks.Any())
            {
                var businessResultAdded = new BusinessResult();
                effluentStockDalService.AddEffluentStocks(filter, new EffluentStockCollection(archivedAddedEffluentStocks), null, businessResultAdded);
                businessResult.Merge(businessResultAdded);
            }

            if (businessResult.IsSuccess && archivedUpdatedEffluentStocks.Any())
            {
                var businessResultUpdated = new BusinessResult();
                effluentStockDalService.UpdateEffluentStocks(filter, new EffluentStockCollection(archivedUpdatedEffluentStocks), businessResultUpdated);
                businessResult.Merge(businessResultUpdated);
            }

            updateData.EntityIdsToDelete = archivedIdsToDelete;
            updateData.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            updateData.SynchronizedElementsInfos.AddedEntitiesCount = archivedAddedEffluentStocks.Count;
            updateData.SynchronizedElementsInfos.UpdatedEntitiesCount = archivedUpdatedEffluentStocks.Count;
            // The deleted count is the number of ids the client sent, whatever the delete step
            // actually removed.
            updateData.SynchronizedElementsInfos.DeletedEntitiesCount = archivedDeletedEffluentStockIds.Count;

            return updateData;
        }

        /// <summary>
        /// Joins each effluent stock to its farm on both FarmId and DomainId, so the farm-group
        /// filters from AddFilterCTTable can refer to PV.Farm.
        /// </summary>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            /* Sync Farm Group*/
            return "   INNER JOIN PV.Farm ON (PV.EffluentStock.FarmId = PV.Farm.FarmId AND PV.EffluentStock.DomainId = PV.Farm.DomainId)";
        }

        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Returns one filter query per SyncVersion, built by SyncHelper for the PV.Farm table.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }

    }
}
