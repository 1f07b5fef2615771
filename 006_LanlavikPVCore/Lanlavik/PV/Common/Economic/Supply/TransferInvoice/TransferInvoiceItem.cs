using System;

namespace Lanlavik.PV.Common.Economic.Supply.TransferInvoice
{
    /// <summary>A line of a transfer invoice.</summary>
    public class TransferInvoiceItem
    {
        public Guid Id { get; set; }

        public Guid SupplyId { get; set; }

        public Guid UnitId { get; set; }

        public decimal Quantity { get; set; }

        public decimal? Price { get; set; }

        /// <summary>Order of the supply in the invoice.</summary>
        public short SupplyOrder { get; set; }
    }
}
