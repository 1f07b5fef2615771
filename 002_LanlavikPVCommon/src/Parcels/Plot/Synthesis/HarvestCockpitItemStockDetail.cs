using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The stock part of a harvest cockpit line: stocks at start and end, quantities delivered, stocked, picked and self-consumed from actions and invoices.</summary>
    public class HarvestCockpitItemStockDetail
    {
        public decimal AutoConsumedInvoice { get; set; }

        public decimal BeginStock { get; set; }

        public decimal DeliveredAction { get; set; }

        public decimal DeliveredInvoice { get; set; }

        public decimal EndingStock { get; set; }

        public decimal PickedInvoice { get; set; }

        public decimal StockedAction { get; set; }

        public decimal StockedInvoice { get; set; }
    }
}
