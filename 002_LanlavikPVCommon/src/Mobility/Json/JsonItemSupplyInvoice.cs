namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A item supply invoice as the mobile synchronisation JSON carries it.</summary>
    public class JsonItemSupplyInvoice
    {
        public string SupplyInvoiceId { get; set; }
    }
}
