/*
 * Moves SIE records through synchronization. LoadData reads the added, updated and deleted sets
 * from SIEDalService, but only for the kinds whose last-entity marker is set in the context.
 * UpdateData applies an incoming batch in order: deletions first, then added items that already
 * exist are moved to the updated set, then linked data is checked. Added items with a broken
 * reference are turned into ids to delete. Updated items with a broken reference are replaced by
 * their stored copies. Only then are updates and adds written. The static
 * SyncSqlQueryService.CurrentSyncContext and ServiceContextPV.Current.CallerKind are shared state
 * that these calls set around the DAL work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.SIE
{
    using SIE = Lanlavik.PV.Common.Map.SIE.SIE;
    public class SyncSIEService : SyncServiceBase, ISyncSIEService
    {
        /// <summary>
        /// The out values start as empty collections, so a caller gets empty sets for any kind
        /// whose marker is null.
        /// </summary>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities,
                                       out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

            addedEntities = new SIECollection();
            updatedEntities = new SIECollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            SIEDalService sIEDalService = new SIEDalService();
            sIEDalService.Br = businessResult;
            SyncFilter syncFilter = syncContext.Parameters;

            // The same GetAddedOrUpdatedSync call is used for both added and updated loads with
            // the same filter. Only the SyncAction set on this shared context tells the two calls
            // apart, so it must be set before each DAL call.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddedEntities;
                addedEntities = sIEDalService.GetAddedOrUpdatedSync(syncFilter);
            }

            // Later loads run only while the result is still successful, so a failed added load
            // leaves the updated and deleted sets empty.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.UpdatedEntities;
                updatedEntities = sIEDalService.GetAddedOrUpdatedSync(syncFilter);
            }

            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.DeletedEntities;
                deletedEntityIds = sIEDalService.GetDeletedSync(syncFilter);
            }

            return syncContext;
        }

        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities,
                                                    IEnumerable deletedEntityIds, Dictionary<Object, Object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            UpdateDataResult updateDataResult = new UpdateDataResult();
            // Cast throws InvalidCastException if an element is not an SIE, or in the deleted list
            // not a Guid.
            SIECollection addedSIEs = new SIECollection(addedEntities.Cast<SIE>().ToList());
            SIECollection updatedSIEs = new SIECollection(updatedEntities.Cast<SIE>().ToList());
            // These two start empty and are filled by CheckLinkedData and UpdateItems. They are
            // returned so the caller can send stored copies back and delete rejected ids.
            SIECollection sIEsToUpdate = new SIECollection();
            List<Guid> deletedSIEIds = deletedEntityIds.Cast<Guid>().ToList();
            List<Guid> sIEIdsToDelete = new List<Guid>();
            SIEFilter sIEFilter = new SIEFilter
            {
                FilterInfoLevels = FilterInfoLevels.MapElement,
                SyncFilter = new SyncFilter { IdsToLoad = new List<Guid>() }
            };

            SIEDalService sIEDalService = new SIEDalService();

            businessResult = new BusinessResult();
            sIEDalService.Br = businessResult;

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            if (businessResult.IsSuccess)
            {
                DeleteItems(deletedSIEIds, sIEFilter, businessResult);
            }
            // Already-existing added items move into updatedSIEs before the linked check, so they
            // are checked and written as updates.
            businessResult.Merge(CheckExistingItems(addedSIEs, updatedSIEs));
            businessResult.Merge(CheckLinkedData(addedSIEs, updatedSIEs, sIEIdsToDelete, sIEFilter));

            // IdsToLoad is non-empty when ids were put there earlier in this method, for example
            // an updated item that received a linked-data warning.
            if (sIEFilter.SyncFilter.IdsToLoad.Any())
            {
                businessResult.Merge(UpdateItems(updatedSIEs, sIEsToUpdate, sIEFilter));
            }

            if (businessResult.IsSuccess)
            {
                sIEDalService.Update(updatedSIEs);
            }

            if (businessResult.IsSuccess)
            {
                sIEDalService.Add(addedSIEs);
            }

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Interactive;

            updateDataResult.EntitiesToUpdate = sIEsToUpdate;
            updateDataResult.EntityIdsToDelete = sIEIdsToDelete;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // The counts are taken after the moves. For example, 3 incoming added items, one
            // already stored and one with a deleted farm, give AddedEntitiesCount 1. The deleted
            // count is the incoming list length, because DeleteItems filters only its own local
            // copy.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedSIEs.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedSIEIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedSIEs.Count;
            return updateDataResult;
        }

        private static void DeleteItems(List<Guid> deletedSIEIds, SIEFilter sIEFilter, BusinessResult br)
        {
            // Only ids still present in PV.SIE are deleted. Reassigning the parameter leaves the
            // caller's list unchanged.
            deletedSIEIds = new CommonRuleService().GetExistingIds(deletedSIEIds, "PV.SIE", "Id", null, br);
            if (br.IsSuccess && deletedSIEIds.Count > 0)
            {
                sIEFilter.SyncFilter.IdsToLoad = deletedSIEIds;
                SIEDalService sIEDalService = new SIEDalService();
                sIEDalService.Br = br;
                sIEDalService.Delete(sIEFilter);
            }
        }

        /// <summary>
        /// For example, added items A and B with A already stored: A is appended to updatedSIEs and
        /// removed from addedSIEs, so B alone is inserted.
        /// </summary>
        private static BusinessResult CheckExistingItems(SIECollection addedSIEs, SIECollection updatedSIEs)
        {
            BusinessResult businessResult = new BusinessResult();
            List<Guid> existingSIEIds = null;
            var addedSIEIds = addedSIEs.Select(item => item.Id).ToList();
            var checkExistingBusinessResult = new BusinessResult();

            existingSIEIds = new CommonRuleService().GetExistingIds(addedSIEIds, "PV.SIE", "Id", null, checkExistingBusinessResult);

            businessResult.Merge(checkExistingBusinessResult);

            if (businessResult.IsSuccess && existingSIEIds != null && existingSIEIds.Any())
            {
                updatedSIEs.AddRange(addedSIEs.Where(item => existingSIEIds.Contains(item.Id)));
                addedSIEs.RemoveAll(item => existingSIEIds.Contains(item.Id));
            }

            return businessResult;
        }

        /// <summary>
        /// Each warning must carry a Guid under EntityRefKey["Id"]. If that id is in addedSIEs, the
        /// item is dropped and its id queued for deletion. If it is in updatedSIEs, the id is
        /// queued for reloading and the item stays until UpdateItems removes it.
        /// </summary>
        private static BusinessResult CheckLinkedData(SIECollection addedSIEs, SIECollection updatedSIEs, List<Guid> sIEIdsToDelete, SIEFilter sIEFilter)
        {
            BusinessResult businessResult = new BusinessResult();
            SIERuleService sIERuleService = new SIERuleService();
            var checkBusinessResult = sIERuleService.CheckLinkedData(addedSIEs);
            businessResult.Merge(checkBusinessResult);
            checkBusinessResult = sIERuleService.CheckLinkedData(updatedSIEs);
            businessResult.Merge(checkBusinessResult);

            if (businessResult.AllWarnings() != null && businessResult.AllWarnings().Any())
            {
                foreach (BusinessViolation warning in businessResult.AllWarnings())
                {
                    var sIEId = (Guid)warning.EntityRefKey["Id"];
                    if (addedSIEs != null && addedSIEs.Any())
                    {
                        if (addedSIEs.Select(item => item.Id).Contains(sIEId))
                        {
                            sIEIdsToDelete.Add(sIEId);
                            addedSIEs.RemoveAll(item => item.Id == sIEId);
                        }
                    }

                    if (updatedSIEs != null && updatedSIEs.Any())
                    {
                        if (updatedSIEs.Select(item => item.Id).Contains(sIEId))
                        {
                            sIEFilter.SyncFilter.IdsToLoad.Add(sIEId);
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Loads the stored copies of the queued ids and drops those items from updatedSIEs, so the
        /// incoming versions are not written. The stored copies go out through sIEsToUpdate. If the
        /// load fails or finds nothing, updatedSIEs is left unchanged.
        /// </summary>
        private static BusinessResult UpdateItems(SIECollection updatedSIEs, SIECollection sIEsToUpdate, SIEFilter sIEFilter)
        {
            BusinessResult businessResult = new BusinessResult();

            SIEDalService sIEDalService = new SIEDalService();
            sIEDalService.Br = businessResult;
            SIECollection loadedSIEs = sIEDalService.LoadNoSync(sIEFilter);
            if (businessResult.IsSuccess && loadedSIEs != null && loadedSIEs.Any())
            {
                updatedSIEs.RemoveAll(item => loadedSIEs.Select(item1 => item1.Id).Contains(item.Id));
                sIEsToUpdate.AddRange(loadedSIEs);
            }

            return businessResult;
        }

        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // Returns the farm join that SyncHelper builds for table PV.Sie.
            return SyncHelper.GetFarmJoin("PV.Sie");
        }

        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Returns the farm-group filter queries, keyed by SyncVersion, that SyncHelper builds
            // for PV.Farm with the flag set to false.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
    }
}
