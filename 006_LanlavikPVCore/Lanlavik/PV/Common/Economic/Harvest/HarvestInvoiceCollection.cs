/*
 * A List of HarvestInvoice, created empty or filled from any sequence whose items are copied in
 * order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    public class HarvestInvoiceCollection : List<HarvestInvoice>
    {
        public HarvestInvoiceCollection()
        {
        }

        public HarvestInvoiceCollection(IEnumerable<HarvestInvoice> harvestInvoices)
        : base(harvestInvoices)
        {
        }
    }
}
