/*
 * Configures the base PC-format sync for soil kinds and, once entities are updated, sends the
 * regions of the added soil kinds to a device. The load and update filters point the base class at
 * the SoilKind node, and SetKeyToEntity writes the key back onto the entity.
 * CompleteUpdatedEntities turns the added soil kinds into one region entry per level-2 region. It
 * serializes that list with the serializer picked by the device sync kind, gzips it and stores it
 * as a package on the device sync history. The business result of that storage call is merged into
 * the caller's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <inheritdoc />
    public class SyncPCFormatSoilKindService : SyncPCFormatServiceBase<Common.List.SoilKind.SoilKind, Guid>, ISyncPCFormatSoilKindService
    {
        /// <inheritdoc />
        protected override LoadPCFormatFilter GetLoadPCFormatFilter()
        {
            // Loading matches entities on the PCFormatSoilKindProperty.Id attribute of SoilKind
            // nodes.
            return new LoadPCFormatFilter
            {
                PCFormatNode = PCFormatNode.SoilKind,
                IdAttributeName = PCFormatSoilKindProperty.Id
            };
        }

        /// <inheritdoc />
        protected override UpdatePCFormatFilter GetUpdatePCFormatFilter()
        {
            return new UpdatePCFormatFilter
            {
                PCFormatNode = PCFormatNode.SoilKind
            };
        }

        /// <inheritdoc />
        protected override Common.List.SoilKind.SoilKind SetKeyToEntity(Common.List.SoilKind.SoilKind entity, Guid key)
        {
            // The same instance is changed and returned, so any caller holding it sees the new
            // key.
            entity.Id = key;
            return entity;
        }

        /// <summary>
        /// Sends the regions of the added soil kinds to the device.
        /// </summary>
        protected override void CompleteUpdatedEntities(IEnumerable<Common.List.SoilKind.SoilKind> addedEntities, IEnumerable<Common.List.SoilKind.SoilKind> updatedEntities, Dictionary<Guid, Guid> switchedEntityIds, DeviceSyncFilter filter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));

            // Only the added entities are sent; updatedEntities and switchedEntityIds take no
            // further part here.
            UpdateDataForSmart(businessResult, addedEntities.ToList(), filter);
        }

        private static void UpdateDataForSmart(BusinessResult businessResult, List<Common.List.SoilKind.SoilKind> addedActions, DeviceSyncFilter deviceSyncFilter)
        {
            SyncSoilKindConverter converter = new SyncSoilKindConverter(addedActions);
            // Convert must run before JsonSoilKindRegions is read, since that list stays empty
            // until then.
            converter.Convert();

            // The serialization format depends on deviceSyncFilter.DeviceSyncKind.
            ISyncSerializer serializer = new SyncDeviceSerializerSelector { DeviceSyncKind = deviceSyncFilter.DeviceSyncKind }.Select();
            SerializeAndAddJsonOut(converter.JsonSoilKindRegions, serializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
        }

        private static void SerializeAndAddJsonOut(object data, ISyncSerializer serializer, Guid syncDeviceHistoryId, BusinessResult br)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                serializer.Serialize(data, ms);
                // Rewinds the stream so compression reads the serialized bytes from the start
                // instead of from the end.
                ms.Position = 0;
                using (System.IO.MemoryStream msOut = new System.IO.MemoryStream(GZipHelper.Compress(ms)))
                {
                    // The package number is incremented automatically, so each call adds a new
                    // SoilKindRegions package for this history id.
                    using (var streamResponse = SyncDeviceHistoryStreamingService.AddJsonOutWithPackageNumberAutoIncrement(syncDeviceHistoryId, SmartphoneConcepts.SoilKindRegions, msOut))
                    {
                        // Errors from storing the stream reach the caller through the merged
                        // result rather than as exceptions.
                        br.Merge(streamResponse.Br);
                    }
                }
            }
        }
    }
}
