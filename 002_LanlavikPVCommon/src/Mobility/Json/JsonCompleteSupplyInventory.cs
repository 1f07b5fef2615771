using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply inventory with its children, as the mobile synchronisation JSON is read back.</summary>
    public class JsonCompleteSupplyInventory : JsonSupplyInventory
    {
        /// <summary>The items of the inventory, added once it is read back.</summary>
        public List<JsonItemSupplyInventory> JsonItemSupplyInventories { get; set; } = new List<JsonItemSupplyInventory>();

        public string SyncStatus { get; set; }
    }
}
