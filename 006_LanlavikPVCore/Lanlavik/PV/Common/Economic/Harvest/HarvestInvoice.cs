/*
 * One sold-harvest invoice: its Guid key, a description and its lines, with Lines null until
 * assigned.
 */
using System;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>An invoice of harvest sold.</summary>
    public class HarvestInvoice
    {
        public Guid Id { get; set; }

        public HarvestInvoiceDescription Description { get; set; }

        public HarvestInvoiceLineCollection Lines { get; set; }
    }
}
