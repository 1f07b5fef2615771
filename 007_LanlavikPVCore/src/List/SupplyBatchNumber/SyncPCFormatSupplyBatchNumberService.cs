/*
 * Fits supply batch numbers into the generic PC-format sync base class. It supplies the format
 * node and id attribute used for loading, the node used for updating, and a way to set an entity's
 * key. When incoming records are switched to ids that are kept, CompleteUpdatedEntities stores
 * each old/kept pair as a device switched-id row under the current sync history.
 * RemoveSwitchedEntities drops entities whose id is a kept id from the added and updated lists.
 */
namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    #region using

    using System;
    using System.Collections.Generic;

    using Lanlavik.PV.Common.List.SupplyBatchNumber;
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Core.Mobility;

    using Lanlavik.Data;
    using System.Linq;

    #endregion

    public class SyncPCFormatSupplyBatchNumberService :
        SyncPCFormatServiceBase<SupplyBatchNumber, Guid>, ISyncPCFormatSupplyBatchNumberService
    {
        protected override LoadPCFormatFilter GetLoadPCFormatFilter()
        {
            return new LoadPCFormatFilter
            {
                PCFormatNode = PCFormatNode.SupplyBatchNumber,
                IdAttributeName = PCFormatSupplyBatchNumberProperty.SupplyBatchNumberId,
            };
        }

        protected override UpdatePCFormatFilter GetUpdatePCFormatFilter()
        {
            return new UpdatePCFormatFilter
            {
                PCFormatNode = PCFormatNode.SupplyBatchNumber,
            };
        }

        /// <summary>
        /// The key is set on the given instance, which is returned as is.
        /// </summary>
        protected override SupplyBatchNumber SetKeyToEntity(SupplyBatchNumber entity, Guid key)
        {
            entity.Id = key;
            return entity;
        }

        protected override void CompleteUpdatedEntities(
            IEnumerable<SupplyBatchNumber> addedEntities,
            IEnumerable<SupplyBatchNumber> updatedEntities,
            Dictionary<Guid, Guid> switchedEntityIds,
            DeviceSyncFilter filter,
            BusinessResult businessResult)
        {
            // A null or empty map means no switch happened, so nothing is recorded.
            if (switchedEntityIds.IsNullOrEmpty() || !switchedEntityIds.Any())
            {
                return;
            }

            List<SyncDeviceSwitchedId> syncSwitchedIds = new List<SyncDeviceSwitchedId>();
            foreach (KeyValuePair<Guid, Guid> switchedEntityId in switchedEntityIds)
            {
                SyncDeviceSwitchedId syncDeviceSwitchedId = new SyncDeviceSwitchedId();
                // Each row gets a new id, and both ids are stored as strings tagged with the
                // SupplyBatchNumber concept.
                syncDeviceSwitchedId.Id = Guid.NewGuid();
                syncDeviceSwitchedId.SyncDeviceHistoryId = filter.SyncDeviceHistoryId;
                syncDeviceSwitchedId.SwitchedId = switchedEntityId.Key.ToString();
                syncDeviceSwitchedId.KeptId = switchedEntityId.Value.ToString();
                syncDeviceSwitchedId.Concept = Common.Concept.SupplyBatchNumber;
                syncSwitchedIds.Add(syncDeviceSwitchedId);
            }

            // The DAL reports into a local result, which is then merged into the caller's.
            BusinessResult businessResultLocal = new BusinessResult();
            new SyncDeviceDAL(null, businessResultLocal).AddSyncDeviceSwitchedIds(syncSwitchedIds);
            businessResult.Merge(businessResultLocal);
        }

        protected override void RemoveSwitchedEntities(List<SupplyBatchNumber> addedEntities,
                                                       List<SupplyBatchNumber> updatedEntities,
                                                       Dictionary<Guid, Guid> switchedEntityIds,
                                                       DeviceSyncFilter filter,
                                                       BusinessResult businessResult)
        {
            if (switchedEntityIds.IsNullOrEmpty() || !switchedEntityIds.Any())
            {
                return;
            }

            // Matching uses the map's values, the kept ids, not its keys. With {A→B}, an entity
            // with id B is removed from both lists and A stays.
            addedEntities.RemoveAll(i => switchedEntityIds.ContainsValue(i.Id));
            updatedEntities.RemoveAll(i => switchedEntityIds.ContainsValue(i.Id));
        }
    }
}
