/*
 * Synchronizes sheets in two steps. LoadData reads the added, updated and deleted sheets for each
 * action whose last-entity marker is set on the context. It reuses one filter and changes only the
 * SyncAction on the static shared context between loads. UpdateData applies an incoming batch in a
 * fixed order: deletions, then a check against the PV.Sheet_Domain table, then updates, then
 * additions. That check turns additions of sheets already stored into updates, and drops updates
 * of sheets not stored, reporting them as warnings and returning their ids in EntityIdsToDelete.
 * Each step writes into its own BusinessResult, which is merged into the overall one, and later
 * steps run only while that result stays successful.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    /// <summary>Service de synchronisation portant sur les fiches.</summary>
    public class SyncSheetService : SyncServiceBase, ISyncSheetService
    {
        #region Methods

        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            Common.ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            // Stays null unless deletions are loaded; only its ids are passed back.
            SheetCollection deletedSheets = null;

            addedEntities = new SheetCollection();
            updatedEntities = new SheetCollection();
            // Every output starts as an empty collection, so a skipped action yields an empty set,
            // never null.
            deletedEntityIds = new List<System.Guid>();
            businessResult = new BusinessResult();

            SheetFilter filter = new SheetFilter
            {
                FilterInfoLevels = FilterInfoLevels.Level3,
                SyncFilter = syncContext.Parameters,
            };

            SheetDalService sheetDalService = new SheetDalService();
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Récupération des ajouts.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
                addedEntities = sheetDalService.LoadSheets(filter, businessResult);
            }

            // Récupération des modifications du domaine.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                updatedEntities = sheetDalService.LoadSheets(filter, businessResult);
            }

            // Récupération des fiches supprimés.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                // Deleted sheets are loaded in full like the others, then reduced to their Id
                // values, the form UpdateData expects for deletions.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                deletedSheets = sheetDalService.LoadSheets(filter, businessResult);
                deletedEntityIds = deletedSheets.Select(sheet => sheet.Id).ToList();
            }

            return syncContext;
        }

        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new BusinessResult();
            // Cast throws if an element is not a Sheet. ToList copies the items into new
            // collections, which the steps below can modify without touching the caller's
            // enumerables.
            SheetCollection addedSheetCollection = new SheetCollection(addedEntities.Cast<Common.Map.Config.Sheet.Sheet>().ToList());
            SheetCollection updatedSheetCollection = new SheetCollection(updatedEntities.Cast<Common.Map.Config.Sheet.Sheet>().ToList());

            List<System.Guid> deletedIds = deletedEntityIds.Cast<System.Guid>().ToList();
            UpdateDataResult updateDataResult = new UpdateDataResult();
            // Built without a SyncFilter, unlike the filter in LoadData.
            SheetFilter filter = new SheetFilter { FilterInfoLevels = FilterInfoLevels.Level3 };
            CommonRuleService commonRuleService = new CommonRuleService();

            BusinessResult currentBusinessResult = new BusinessResult();
            List<Guid> unexistingIds;
            List<Guid> unexistingAddedSheet = new List<Guid>();
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Suppression des fiches.
            if (businessResult.IsSuccess && deletedIds.Any())
            {
                currentBusinessResult = new BusinessResult();
                SheetDalService.DeleteSheets(filter, deletedIds, currentBusinessResult);
                businessResult.Merge(currentBusinessResult);
            }

            // Remplacement de Add pour la Sheet Id
            currentBusinessResult = new BusinessResult();
            List<Guid> existingSheetIds = null;

            List<Guid> addedSheetIds = addedSheetCollection.Select(item => item.Id).ToList();

            // Looks up the PV.Sheet_Domain table, column SheetId, to find which incoming added ids
            // are already stored.
            if (addedSheetIds != null && addedSheetIds.Any())
            {
                existingSheetIds = commonRuleService.GetExistingIds<Guid>(addedSheetCollection.Select(item => item.Id).ToList(),
                                                                         "PV.Sheet_Domain",
                                                                         "SheetId",
                                                                         null, currentBusinessResult);
                businessResult.Merge(currentBusinessResult);
            }

            if (businessResult.IsSuccess && existingSheetIds != null && existingSheetIds.Any())
            {
                // Example: with added {A, B}, updated {C} and A already stored, the updates become
                // {C, A} and the additions {B}.
                updatedSheetCollection.AddRange(addedSheetCollection.Where(item => existingSheetIds.Contains(item.Id)));
                addedSheetCollection.RemoveAll(item => existingSheetIds.Contains(item.Id));
            }

            // Mise à jour des domaines modifiés.
            currentBusinessResult = new BusinessResult();
            // Runs on the merged update list, including any additions moved over above.
            unexistingIds = commonRuleService.GetUnexistingIds<Guid>(updatedSheetCollection.Select(item => item.Id).ToList(),
                                                                     "PV.Sheet_Domain",
                                                                     "SheetId",
                                                                     null, currentBusinessResult);
            businessResult.Merge(currentBusinessResult);

            if (businessResult.IsSuccess && unexistingIds != null && unexistingIds.Any())
            {
                // Extraction des modification du résultat de synchronisation.
                unexistingAddedSheet.AddRange(updatedSheetCollection.Where(item => unexistingIds.Contains(item.Id)).Select(item => item.Id));

                // Remontée des eventuels conflits.
                foreach (Common.Map.Config.Sheet.Sheet sheet in updatedSheetCollection.Where(item => unexistingIds.Contains(item.Id)))
                {
                    businessResult.AddWarning(BusinessErrorKindsPV.Sync.CommonRef.DeletedModified, sheet.Name);
                }

                updatedSheetCollection.RemoveAll(item => unexistingIds.Contains(item.Id));
            }

            if (businessResult.IsSuccess && updatedSheetCollection.Any())
            {
                currentBusinessResult = new BusinessResult();
                SheetDalService.UpdateSheets(updatedSheetCollection, currentBusinessResult);
                businessResult.Merge(currentBusinessResult);
            }

            // Additions run last, after the filtered updates, using the Level3 filter.
            if (businessResult.IsSuccess && addedSheetCollection.Any())
            {
                currentBusinessResult = new BusinessResult();
                SheetDalService.AddSheets(filter, addedSheetCollection, currentBusinessResult);
                businessResult.Merge(currentBusinessResult);
            }

            updateDataResult.EntityIdsToDelete = unexistingAddedSheet;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts come from the collections after the moves above, whether or not the data
            // calls ran or succeeded. The deleted count is the number of requested ids. The
            // example ends with added 1 and updated 1.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedSheetCollection.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedSheetCollection.Count;

            return updateDataResult;
        }
        #endregion
    }
}
