namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply inventory with its children, as the mobile synchronisation JSON is read back.</summary>
    public class JsonCompleteSupplyInventory : JsonSupplyInventory
    {
        public string JsonItemSupplyInventories { get; set; }

        public string SyncStatus { get; set; }
    }
}
