namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply inventory as the mobile synchronisation JSON carries it.</summary>
    public class JsonSupplyInventory
    {
        public string Id { get; set; }
    }
}
