/*
 * Moves map settings (map categories and map sheet settings) between the sync layer and the
 * database, each side in its own DataAccessSession. LoadData reads the settings stored with
 * Guid.Empty as owner and those of the current third and returns them as one added and one updated
 * SyncMapSettings. UpdateData writes incoming items back through MapDalService. Every DAL call in
 * a method shares one BusinessResult, and the session is committed only if that result is still a
 * success at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map;

public class SyncMapSettingsService : SyncServiceBase, ISyncMapSettingsService
{
    /// <summary>
    /// Sends the whole set in one pass. Deleted ids are always empty, and the Last*EntityId markers
    /// are cleared before returning.
    /// </summary>
    public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(syncContext, "syncContext");

        addedEntities = new List<SyncMapSettings>();
        updatedEntities = new List<SyncMapSettings>();
        deletedEntityIds = new List<Guid>();
        businessResult = new BusinessResult();
        // Assigned before the Add/Update blocks because they set SyncAction through this same
        // static property rather than through syncContext.
        SyncSqlQueryService.CurrentSyncContext = syncContext;
        using (var connect = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
        {
            var thirdId = PVContextService.GetCurrentThird(connect.Connection as Lanlavik.Progiciel.Data.Connect, businessResult);

            // The added item gets empty category lists. Only its sheet settings are queried under
            // Add, while categories are loaded only for the updated item below.
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
            var smallLimitItem = new SyncMapSettings();
            // CurrentLastEntityId is set to Guid.Empty's text before every query in both blocks,
            // so no query follows a value left by the previous one.
            SyncSqlQueryService.CurrentLastEntityId = Guid.Empty.ToString();
            smallLimitItem.MapCategoriesClient = new List<Common.Map.Config.MapCategory>();
            SyncSqlQueryService.CurrentLastEntityId = Guid.Empty.ToString();
            smallLimitItem.MapCategoriesUser = new List<Common.Map.Config.MapCategory>();
            SyncSqlQueryService.CurrentLastEntityId = Guid.Empty.ToString();
            smallLimitItem.MapSheetSettingsClient = MapDalService.GetAddedOrUpdatedMapSheetSettingsSync(Guid.Empty, connect.Connection, businessResult);
            SyncSqlQueryService.CurrentLastEntityId = Guid.Empty.ToString();
            smallLimitItem.MapSheetSettingsUser = MapDalService.GetAddedOrUpdatedMapSheetSettingsSync(thirdId, connect.Connection, businessResult);

            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
            var uPriceCaseItem = new SyncMapSettings();
            SyncSqlQueryService.CurrentLastEntityId = Guid.Empty.ToString();
            uPriceCaseItem.MapCategoriesClient = MapDalService.GetAllMapCategorySettingsSync(Guid.Empty, connect.Connection, businessResult);
            SyncSqlQueryService.CurrentLastEntityId = Guid.Empty.ToString();
            uPriceCaseItem.MapCategoriesUser = MapDalService.GetAllMapCategorySettingsSync(thirdId, connect.Connection, businessResult);
            SyncSqlQueryService.CurrentLastEntityId = Guid.Empty.ToString();
            uPriceCaseItem.MapSheetSettingsClient = MapDalService.GetAddedOrUpdatedMapSheetSettingsSync(Guid.Empty, connect.Connection, businessResult);
            SyncSqlQueryService.CurrentLastEntityId = Guid.Empty.ToString();
            uPriceCaseItem.MapSheetSettingsUser = MapDalService.GetAddedOrUpdatedMapSheetSettingsSync(thirdId, connect.Connection, businessResult);

            // On failure the empty lists created at the top are returned instead of partial data.
            if (businessResult.IsSuccess)
            {
                addedEntities = new List<SyncMapSettings> { smallLimitItem }.ToList();
                updatedEntities = new List<SyncMapSettings> { uPriceCaseItem }.ToList();
            }
            if (businessResult.IsSuccess)
            {
                // Without Complete the session is disposed uncommitted.
                connect.Complete();
            }

        }

        // Cleared whether or not the load succeeded.
        syncContext.LastAddedEntityId = null;
        syncContext.LastUpdatedEntityId = null;
        syncContext.LastDeletedEntityId = null;
        return syncContext;
    }

    /// <summary>
    /// Applies every item's user categories and both kinds of sheet settings. The returned counts
    /// cover sheet settings only.
    /// </summary>
    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
        SyncSqlQueryService.CurrentSyncContext = syncContext;
        // Set before the null checks, so it is already changed if a check fails.
        ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;
        ParameterHelper.CheckNullParameter(syncContext, "syncContext");
        ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
        ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
        ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");
        businessResult = new BusinessResult();
        // Cast is lazy. Each SelectMany and Sum below enumerates the input again, and an element
        // that is not a SyncMapSettings fails only at that point.
        var addedAndSoldDiscountCategoryItems = addedEntities.Cast<SyncMapSettings>();
        var updatedDiscountCategoryItems = updatedEntities.Cast<SyncMapSettings>();
        using (var connect = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
        {
            var thirdId = PVContextService.GetCurrentThird(connect.Connection as Lanlavik.Progiciel.Data.Connect, businessResult);

            // Only MapCategoriesUser is written, under thirdId. Incoming MapCategoriesClient lists
            // are not stored. Later calls still run after an earlier one marks businessResult as
            // failed.
            MapDalService.AddOrUpdateMapCategorySettings(addedAndSoldDiscountCategoryItems.SelectMany(item => item.MapCategoriesUser), thirdId, connect.Connection, businessResult);
            MapDalService.AddOrUpdateMapCategorySettings(updatedDiscountCategoryItems.SelectMany(item => item.MapCategoriesUser), thirdId, connect.Connection, businessResult);

            // Client sheet settings are written with a null owner and user sheet settings with
            // thirdId, for both added and updated items.
            MapDalService.AddOrUpdateMapSheetSettings(addedAndSoldDiscountCategoryItems.SelectMany(item => item.MapSheetSettingsClient), null, connect.Connection, businessResult);
            MapDalService.AddOrUpdateMapSheetSettings(addedAndSoldDiscountCategoryItems.SelectMany(item => item.MapSheetSettingsUser), thirdId, connect.Connection, businessResult);
            MapDalService.AddOrUpdateMapSheetSettings(updatedDiscountCategoryItems.SelectMany(item => item.MapSheetSettingsClient), null, connect.Connection, businessResult);
            MapDalService.AddOrUpdateMapSheetSettings(updatedDiscountCategoryItems.SelectMany(item => item.MapSheetSettingsUser), thirdId, connect.Connection, businessResult);

            if (businessResult.IsSuccess)
            {
                connect.Complete();
            }
        }

        // Built even when the writes failed. For example, one added item with 2 client and 3 user
        // sheet settings gives AddedEntitiesCount 5, while its categories add nothing.
        return new UpdateDataResult
        {
            EntityIdsToDelete = null,
            SynchronizedElementsInfos = new SynchronizedElementsInfos
            {
                AddedEntitiesCount = addedAndSoldDiscountCategoryItems.Sum(item => item.MapSheetSettingsClient.Count + item.MapSheetSettingsUser.Count),
                DeletedEntitiesCount = 0,
                UpdatedEntitiesCount = updatedDiscountCategoryItems.Sum(item => item.MapSheetSettingsClient.Count + item.MapSheetSettingsUser.Count)
            }
        };
    }
}
