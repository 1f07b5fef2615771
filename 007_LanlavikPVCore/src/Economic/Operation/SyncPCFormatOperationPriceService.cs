/*
 * Maps operation prices to the PC format: load and update both target the OperationPrice node,
 * loading matches entries by the Id attribute, and the Guid key read back is written into the
 * entity's Id.
 */
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using System;

namespace Lanlavik.PV.Core.Economic.Operation
{
    public class SyncPCFormatOperationPriceService : SyncPCFormatServiceBase<OperationPrice, Guid>, ISyncPCFormatOperationPriceService
    {
        protected override LoadPCFormatFilter GetLoadPCFormatFilter() => new LoadPCFormatFilter()
        {
            PCFormatNode = PCFormatNode.OperationPrice,
            IdAttributeName = PCFormatOperationPriceProperty.Id
        };

        protected override UpdatePCFormatFilter GetUpdatePCFormatFilter() => new UpdatePCFormatFilter()
        {
            PCFormatNode = PCFormatNode.OperationPrice
        };

        protected override OperationPrice SetKeyToEntity(OperationPrice entity, Guid key)
        {
            entity.Id = key;
            return entity;
        }
    }
}
