using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// informations liées à la mise à jour ou suppression d'une facture de récolte 
    /// </summary>
    public class HarvestInvoiceEventArgs : EventArgs
    {
        /// <summary>
        /// Both sets are taken from the caller as is and may be null.
        /// </summary>
        public HashSet<Guid> HarvestInvoiceIds { get; private set; }

        public HashSet<Guid> PickingSupplyIds { get; private set; }

        public HarvestInvoiceEventArgs(HashSet<Guid> harvestInvoiceIds, HashSet<Guid> pickingSupplyIds)
        {
            this.HarvestInvoiceIds = harvestInvoiceIds;
            // The picking supply ids let the stock module refresh supplies touched by these
            // invoices.
            this.PickingSupplyIds = pickingSupplyIds;
        }
    }
}
