/*
 * Synchronises sheet categories between a client and the database. LoadData stores the context in
 * the static SyncSqlQueryService.CurrentSyncContext and, for each of add, update and delete whose
 * last-entity marker is set, sets SyncAction and reruns the same filtered load; only that action
 * tells the three calls apart. UpdateData applies client changes in order. It deletes first, turns
 * adds whose ids already exist into updates, and drops updates whose rows are gone, returning
 * their ids with warnings. Then it writes updates and adds. Each step after the first runs only
 * while the merged BusinessResult reports success.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Map;
/// <summary>
/// Class SyncSheetCategoryService.
/// </summary>
public class SyncSheetCategoryService : SyncServiceBase, ISyncSheetCategoryService
{
    ///<inheritdoc cref="SyncServiceBase.LoadData"/>
    public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

        SheetCategoryCollection sheetCategories;

        // The outputs start empty, so a caller gets empty collections for any action whose marker
        // is null or whose step is skipped after a failure.
        addedEntities = new SheetCategoryCollection();
        updatedEntities = new SheetCategoryCollection();
        deletedEntityIds = new List<Guid>();

        businessResult = new BusinessResult();

        // The client's sync parameters go into the filter; the same filter instance is reused for
        // all three loads.
        SheetCategoryFilter filter = new SheetCategoryFilter() { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.None, SyncFilter = syncContext.Parameters };
        var sheetCategoryDalService = new SheetCategoryDalService();

        // This must be set before any load, because each load below reads its SyncAction from this
        // static context instead of from the filter.
        SyncSqlQueryService.CurrentSyncContext = syncContext;

        // Selects SheetCategories which were added after the last synchronisation of the requesting client.
        if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
        {
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
            // The DAL records errors in businessResult, and the later steps check its IsSuccess
            // before running.
            addedEntities = sheetCategoryDalService.LoadSheetCategories(filter, businessResult);
        }

        // Selects SheetCategories which were updated after the last synchronisation of the requesting client.
        if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
        {
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
            updatedEntities = sheetCategoryDalService.LoadSheetCategories(filter, businessResult);
        }

        // Selects SheetCategories which were deleted after the last synchronisation of the requesting client.
        if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
        {
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
            sheetCategories = sheetCategoryDalService.LoadSheetCategories(filter, businessResult);
            // The client only needs the identifiers of deleted rows, so the loaded entities are
            // reduced to their Ids.
            deletedEntityIds = sheetCategories.Select(sheetCategory => sheetCategory.Id).ToList();
        }

        // The same context instance comes back, with SyncAction left at whichever action was set
        // last.
        return syncContext;
    }

    ///<inheritdoc cref="SyncServiceBase.UpdateData"/>
    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
        ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
        ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
        ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

        businessResult = new BusinessResult();

        // Cast throws if any element is not a SheetCategory, or in the next lines not a Guid.
        SheetCategoryCollection addedSheetCategories = new SheetCategoryCollection(addedEntities.Cast<SheetCategory>().ToList());
        SheetCategoryCollection updatedSheetCategories = new SheetCategoryCollection(updatedEntities.Cast<SheetCategory>().ToList());
        List<Guid> deletedSheetCategoryIds = deletedEntityIds.Cast<Guid>().ToList();

        UpdateDataResult updateDataResult = new UpdateDataResult();
        // Unlike LoadData, this filter carries no SyncFilter.
        var filter = new SheetCategoryFilter() { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.None };
        var sheetCategoryDalService = new SheetCategoryDalService();
        var commonRuleService = new CommonRuleService();
        BusinessResult unexistingIdsBusinessResult = new BusinessResult();

        List<Guid> entityIdsToDelete = [];

        SyncSqlQueryService.CurrentSyncContext = syncContext;

        BusinessResult currentBusinessResult;

        // Deletes run before adds and updates, so a delete cannot remove a row this call has just
        // written.
        if (businessResult.IsSuccess && deletedSheetCategoryIds.Any())
        {
            currentBusinessResult = new BusinessResult();
            sheetCategoryDalService.DeleteSheetCategories(filter, deletedSheetCategoryIds, currentBusinessResult);
            businessResult.Merge(currentBusinessResult);
        }

        BusinessResult addBusinessResult = new BusinessResult();
        List<Guid> existingSheetCategoryIds = null;
        List<Guid> sheetCategoryIdsToAdd = addedSheetCategories?.Select(item => item.Id).ToList();
        if (sheetCategoryIdsToAdd != null && sheetCategoryIdsToAdd.Any())
        {
            // This looks up which of the incoming ids already have a row in PV.SheetCategory,
            // matching on column Id.
            existingSheetCategoryIds = new CommonRuleService().GetExistingIds(addedSheetCategories.Select(item => item.Id).ToList(), "PV.SheetCategory", "Id", null, addBusinessResult);
            businessResult.Merge(addBusinessResult);
        }

        // Example: if adds A and B arrive and A already exists, A is moved to the updates and only
        // B is inserted.
        if (businessResult.IsSuccess && existingSheetCategoryIds != null && existingSheetCategoryIds.Any())
        {
            updatedSheetCategories.AddRange(addedSheetCategories.Where(item => existingSheetCategoryIds.Contains(item.Id)));
            addedSheetCategories.RemoveAll(item => existingSheetCategoryIds.Contains(item.Id));
        }

        // This runs even after a failure, but its result is used only while the merged result
        // still reports success.
        List<Guid> unexistingIds = commonRuleService.GetUnexistingIds(updatedSheetCategories.Select(item => item.Id).ToList(), "PV.SheetCategory", "Id", null, unexistingIdsBusinessResult);
        businessResult.Merge(unexistingIdsBusinessResult);

        if (businessResult.IsSuccess && unexistingIds != null && unexistingIds.Any())
        {
            // Example: an update for C whose row was deleted meanwhile puts C in
            // EntityIdsToDelete, raises a DeletedModified warning naming C, and C is not written.
            entityIdsToDelete.AddRange(updatedSheetCategories.Where(item => unexistingIds.Contains(item.Id)).Select(item => item.Id));
            foreach (var sheetCategory in updatedSheetCategories.Where(item => unexistingIds.Contains(item.Id)))
            {
                businessResult.AddWarning(BusinessErrorKindsPV.Sync.CommonRef.DeletedModified, sheetCategory.Name);
            }
            updatedSheetCategories.RemoveAll(item => unexistingIds.Contains(item.Id));
        }

        // Send updated SheetCategories to DB

        if (businessResult.IsSuccess && updatedSheetCategories.Any())
        {
            currentBusinessResult = new BusinessResult();
            // Updates are written before adds. A failure here leaves businessResult unsuccessful,
            // so the insert is skipped.
            sheetCategoryDalService.UpdateSheetCategories(filter, updatedSheetCategories, currentBusinessResult);
            businessResult.Merge(currentBusinessResult);
        }

        // Send added SheetCategories to DB

        if (businessResult.IsSuccess && addedSheetCategories.Any())
        {
            currentBusinessResult = new BusinessResult();
            sheetCategoryDalService.AddSheetCategories(filter, addedSheetCategories, currentBusinessResult);
            businessResult.Merge(currentBusinessResult);
        }

        updateDataResult.EntityIdsToDelete = entityIdsToDelete;
        updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
        // The counts come from the lists after reclassification and are set even if a write
        // failed. The deleted count is the number of requested ids.
        updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedSheetCategories.Count;
        updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedSheetCategoryIds.Count;
        updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedSheetCategories.Count;

        return updateDataResult;
    }
}
