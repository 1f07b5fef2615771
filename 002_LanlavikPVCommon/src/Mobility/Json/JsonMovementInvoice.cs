namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A movement invoice as the mobile synchronisation JSON carries it.</summary>
    public class JsonMovementInvoice
    {
        public string Id { get; set; }
    }
}
