using System;

namespace Lanlavik.PV.Common.Economic.Supply.TransferInvoice
{
    /// <summary>A line of a transfer invoice.</summary>
    public class TransferInvoiceItem
    {
        public Guid Id { get; set; }
    }
}
