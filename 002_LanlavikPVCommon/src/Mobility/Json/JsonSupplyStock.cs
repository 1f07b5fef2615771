namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply stock as the mobile synchronisation JSON carries it.</summary>
    public class JsonSupplyStock
    {
        public string Id { get; set; }
    }
}
