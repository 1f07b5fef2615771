using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply invoice with its children, as the mobile synchronisation JSON is read back.</summary>
    public class JsonCompleteSupplyInvoice : JsonSupplyInvoice
    {
        /// <summary>The items of the invoice, added once it is read back.</summary>
        public List<JsonItemSupplyInvoice> JsonItemSupplyInvoices { get; set; } = new List<JsonItemSupplyInvoice>();

        public string SyncStatus { get; set; }
    }
}
