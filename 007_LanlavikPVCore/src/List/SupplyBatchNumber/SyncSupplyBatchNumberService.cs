/*
 * Plugs supply batch numbers into the generic PC sync pipeline. Loading, adding, updating and
 * deleting are delegated to SupplyBatchNumberDalService with a null second argument. The other
 * overrides add checks that belong to this entity alone. Before conflict handling in a device
 * sync, an incoming batch number whose supply id was switched on that device is given the kept
 * supply id. Linked-data checks report entities whose supply or farm group is flagged as deleted.
 * Duplicates of existing batch numbers are found through the rule service, and their ids are then
 * switched in the two join tables that reference batch numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    /// <inheritdoc/>
    public class SyncSupplyBatchNumberService : SyncPCServiceBase<Common.List.SupplyBatchNumber.SupplyBatchNumber, List<Common.List.SupplyBatchNumber.SupplyBatchNumber>, SupplyBatchNumberFilter>, ISyncSupplyBatchNumberService
    {
        #region Load & Choice & Required
        /// <inheritdoc/>
        protected override BusinessResult<List<Common.List.SupplyBatchNumber.SupplyBatchNumber>> LoadEntities(SupplyBatchNumberFilter filter)
        {
            return SupplyBatchNumberDalService.Load(filter, null);
        }
        #endregion

        #region AddUpdtDel
        /// <inheritdoc/>
        protected override BusinessResult AddEntities(List<Common.List.SupplyBatchNumber.SupplyBatchNumber> addedEntities, SupplyBatchNumberFilter filter)
        {
            return SupplyBatchNumberDalService.AddSync(addedEntities, null);
        }

        /// <inheritdoc/>
        protected override BusinessResult UpdateEntities(List<Common.List.SupplyBatchNumber.SupplyBatchNumber> updatedEntities, SupplyBatchNumberFilter filter)
        {
            return SupplyBatchNumberDalService.Update(updatedEntities, null);
        }

        /// <inheritdoc/>
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, SupplyBatchNumberFilter filter)
        {
            return SupplyBatchNumberDalService.Delete(deletedEntityIds, null);
        }
        #endregion

        #region CheckLinkedData
        /// <inheritdoc/>
        protected override BusinessResult<List<Guid>> CheckLinkedData(List<Common.List.SupplyBatchNumber.SupplyBatchNumber> entities)
        {
            // This check covers only supplies. Farm groups are checked separately in
            // CheckDeletedFarmGroups.
            BusinessResult<List<Guid>> res = CheckSupply(entities);
            return res;
        }

        private static BusinessResult<List<Guid>> CheckSupply(List<Common.List.SupplyBatchNumber.SupplyBatchNumber> entities)
        {
            BusinessResult<List<Guid>> br = new BusinessResult<List<Guid>>();
            SyncSupplyBatchNumberRuleService rsObj = new SyncSupplyBatchNumberRuleService();
            // The selector, the table "PV.Supply" and the column "Id" tell CheckExistingData which
            // reference to test. Its errors go into br with the DescriptionDataDeleted kind. The
            // message id is the one that GetSyncMessage formats with the batch number's Code.
            rsObj.CheckExistingData(entities, (item) => item.SupplyId, new SyncSupplyBatchNumberMessageParameters
            {
                MessageId = "Core.List.SupplyBatchNumber.Message.SyncSupplyBatchNumberMessage",
                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
            }, "PV.Supply", "Id", br);
            // Errors of that kind in br are turned into the list of violating entity ids, read
            // through the Id property name, and that list becomes the result value.
            br.Value = new CommonRule().GetViolatedEntityIds(br, nameof(Common.List.SupplyBatchNumber.SupplyBatchNumber.Id), BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted);
            return br;
        }

        /// <inheritdoc/>
        protected override BusinessResult<List<Guid>> CheckDeletedFarmGroups(List<Common.List.SupplyBatchNumber.SupplyBatchNumber> entities)
        {
            BusinessResult<List<Guid>> br = new BusinessResult<List<Guid>>();
            SyncSupplyBatchNumberRuleService rsObj = new SyncSupplyBatchNumberRuleService();
            // This works like CheckSupply, but tests FarmGroupId against the "Id" column of
            // "PV.FarmGroup".
            rsObj.CheckExistingData(entities, (item) => item.FarmGroupId, new SyncSupplyBatchNumberMessageParameters
            {
                MessageId = "Core.List.SupplyBatchNumber.Message.SyncSupplyBatchNumberMessage",
                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
            }, "PV.FarmGroup", "Id", br);
            br.Value = new CommonRule().GetViolatedEntityIds(br, nameof(Common.List.SupplyBatchNumber.SupplyBatchNumber.Id), BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted);
            return br;
        }
        #endregion CheckLinkedData

        #region PartnerWithClient
        /// <summary>
        /// Check if the synchronized entities already exist. If so, returns their id In {Id - New Id} Switchable entities dataStructure
        /// </summary>
        /// <param name="entities">List of entities to check</param>
        /// <returns>Dictionary of the existing ids keyed by the ids of the synchronized entities</returns>
        protected override BusinessResult<Dictionary<Guid, Guid>> CheckSwitchableEntities(List<Common.List.SupplyBatchNumber.SupplyBatchNumber> entities)
        {
            // An existing batch number matches when it has the same Code, SupplyId, FarmGroupId
            // and current domain but a different Id. The map goes from the incoming id to the
            // existing id and keeps only the first match per incoming id. An empty list gives an
            // empty map without a database call.
            return SyncSupplyBatchNumberRuleService.CheckSwitchableEntities(entities);
        }

        /// <inheritdoc/>
        protected override BusinessResult SwitchEntities(Dictionary<Guid, Guid> switchedEntityIds, SupplyBatchNumberFilter filter)
        {
            var br = new BusinessResult();
            // Each key is a join table and each value is the column that holds the batch number
            // id. Both are passed, with the switched id map, to SwitchEntityIds under
            // DataKinds.Transaction. Any new table that references batch numbers would have to be
            // listed here too.
            Dictionary<string, string> joinedEntitiesToUpdate = new Dictionary<string, string>();
            joinedEntitiesToUpdate.Add("PV.ActionSupply_SupplyBatchNumber", "SupplyBatchNumberId");
            joinedEntitiesToUpdate.Add("PV.ItemSupplyEntry_SupplyBatchNumber", "SupplyBatchNumberId");
            new CommonRuleService().SwitchEntityIds(joinedEntitiesToUpdate, switchedEntityIds, DataKinds.Transaction, null, br);
            return br;
        }
        #endregion PartnerWithClient
        #region SQL

        #region Mobility
        /// <summary>
        /// Gets the farm group filter queries of the change tracking table
        /// </summary>
        /// <param name="syncContext">The synchronize context.</param>
        /// <returns>the filter queries by sync version</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Builds farm group filter queries, one per sync version, for the PV.SupplyBatchNumber
            // change-tracking table.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.SupplyBatchNumber", true);
        }
        #endregion Mobility

        #endregion SQL

        #region Mobilitï¿½

        /// <inheritdoc/>
        protected override void TreatmentBeforeConflictManagement(SupplyBatchNumberFilter filter, List<Common.List.SupplyBatchNumber.SupplyBatchNumber> addedEntities, List<Common.List.SupplyBatchNumber.SupplyBatchNumber> updatedEntities, List<Guid> deletedEntityIds, Dictionary<Guid, Guid> switchedEntityIds, BusinessResult<UpdateDataResult<List<Common.List.SupplyBatchNumber.SupplyBatchNumber>, Guid>> br)
        {
            // The cast gives null for any sync filter that is not a DeviceSyncFilter, and then no
            // supply id is switched.
            DeviceSyncFilter deviceSyncFilter = filter.SyncFilter as DeviceSyncFilter;
            
            if (deviceSyncFilter != null)
            {
                // Changed entities are appended to br.Value.EntitiesToUpdate, so the new supply id
                // is saved along with the other updates.
                SwitchSupplyId(addedEntities, updatedEntities, deviceSyncFilter, br.Value.EntitiesToUpdate, br);
            }
        }

        private static void SwitchSupplyId(List<Common.List.SupplyBatchNumber.SupplyBatchNumber> addedEntities,
                                                            List<Common.List.SupplyBatchNumber.SupplyBatchNumber> updatedEntities,
                                                            DeviceSyncFilter deviceSyncFilter,
                                                            List<Common.List.SupplyBatchNumber.SupplyBatchNumber> entitiesToUpdate,
                                                            BusinessResult br)
        {
            // Loads the supply ids switched for this device sync history. A failed load or an
            // empty list returns before any entity is touched.
            List<SyncDeviceSwitchedId> switchedIds = new Mobility.SyncDeviceDAL(null, br).LoadSyncDeviceSwitchedIds(deviceSyncFilter.SyncDeviceHistoryId, Concept.Supply);
            if (!br.IsSuccess || switchedIds.Count == 0)
            {
                return;
            }
            // Union drops duplicates under SupplyBatchNumber's default equality, so an entity
            // present in both lists can be visited only once.
            foreach (var item in addedEntities.Union(updatedEntities))
            {
                foreach (SyncDeviceSwitchedId switchedId in switchedIds)
                {
                    // The comparison is between strings. SupplyId.ToString() gives the hyphenated
                    // form without braces, so SwitchedId matches only when stored in that same
                    // form.
                    if (item.SupplyId.ToString() == switchedId.SwitchedId)
                    {
                        // The Guid constructor throws FormatException if KeptId is not a valid
                        // guid string.
                        item.SupplyId = new System.Guid(switchedId.KeptId);
                        // The Exists check by Id keeps each entity in entitiesToUpdate at most
                        // once, even when it is already there or matches more than once.
                        if (!entitiesToUpdate.Exists(item2 => item2.Id == item.Id))
                        {
                            entitiesToUpdate.Add(item);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
