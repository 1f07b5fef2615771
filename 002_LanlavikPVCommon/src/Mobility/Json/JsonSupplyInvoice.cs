namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply invoice as the mobile synchronisation JSON carries it.</summary>
    public class JsonSupplyInvoice
    {
        public string Id { get; set; }
    }
}
