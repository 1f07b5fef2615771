namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply invoice with its children, as the mobile synchronisation JSON is read back.</summary>
    public class JsonCompleteSupplyInvoice : JsonSupplyInvoice
    {
        public string JsonItemSupplyInvoices { get; set; }

        public string SyncStatus { get; set; }
    }
}
