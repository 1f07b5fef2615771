/*
 * Supplies the base synchronization class with what it needs for supply invoices. It gives the
 * node and id attribute to load from, the deletion node used for updates, and how to put a Guid
 * key on an entry. After loading, it marks every newly added entry as a supply invoice, while
 * updated entries are left as they are.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Mobility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Supply
{
    public class SyncPCFormatSupplyInvoiceService : SyncPCFormatServiceBase<SupplyEntry, Guid>, ISyncPCFormatSupplyInvoiceService
    {
        /// <summary>
        /// Supply invoices are read from the SupplyInvoice node, with the Id property as the
        /// identifying attribute and no threshold concept.
        /// </summary>
        protected override LoadPCFormatFilter GetLoadPCFormatFilter()
        {
            return new LoadPCFormatFilter()
            {
                PCFormatNode = PCFormatNode.SupplyInvoice,
                ThresholdConcept = ThresholdConcept.Unknow,
                IdAttributeName = PCFormatSupplyInventoryProperty.Id
            };
        }

        /// <summary>
        /// Updates target the SupplyInvoiceDeletion node.
        /// </summary>
        protected override UpdatePCFormatFilter GetUpdatePCFormatFilter()
        {
            return new UpdatePCFormatFilter()
            {
                PCFormatNode = PCFormatNode.SupplyInvoiceDeletion,
            };
        }

        /// <summary>
        /// The key is written into Id and the same instance is returned.
        /// </summary>
        protected override SupplyEntry SetKeyToEntity(SupplyEntry entity, Guid key)
        {
            entity.Id = key; return entity;
        }

        protected override void CompleteLoadedEntities(IEnumerable<SupplyEntry> addedEntities, IEnumerable<SupplyEntry> updatedEntities, BusinessResult businessResult)
        {
            // The lambda always returns true, so All visits every added entry and sets its kind.
            addedEntities.All(item =>
            {
                item.SupplyEntryDescription.SupplyEntryKind = (int)SupplyEntryKind.SupplyInvoice;
                return true;
            });
        }
    }
}
