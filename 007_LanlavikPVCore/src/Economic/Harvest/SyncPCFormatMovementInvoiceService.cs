/*
 * Supplies the MovementInvoice-specific parts of the generic PC-format sync base. Both the load
 * filter and the update filter target the ClientPosting node, and a synced key is written to the
 * entity's Id.
 */
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Core.Mobility;
using System;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    public class SyncPCFormatMovementInvoiceService : SyncPCFormatServiceBase<MovementInvoice, Guid>, ISyncPCFormatMovementInvoiceService
    {
        /// <inheritdoc />
        protected override LoadPCFormatFilter GetLoadPCFormatFilter()
        {
            // Loading uses no threshold concept and no id attribute; both are left Undefined.
            return new LoadPCFormatFilter
            {
                PCFormatNode = PCFormatNode.ClientPosting,
                ThresholdConcept = Common.Threshold.ThresholdConcept.Undefined,
                IdAttributeName = PCFormatMovementInvoiceProperty.Undefined
            };
        }

        /// <inheritdoc />
        protected override UpdatePCFormatFilter GetUpdatePCFormatFilter()
        {
            return new UpdatePCFormatFilter
            {
                PCFormatNode = PCFormatNode.ClientPosting
            };
        }

        /// <inheritdoc />
        protected override MovementInvoice SetKeyToEntity(MovementInvoice entity, Guid key)
        {
            // The same instance is returned after its Id is set.
            entity.Id = key;
            return entity;
        }
    }
}
