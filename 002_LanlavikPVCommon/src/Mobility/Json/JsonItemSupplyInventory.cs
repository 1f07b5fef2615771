namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A item supply inventory as the mobile synchronisation JSON carries it.</summary>
    public class JsonItemSupplyInventory
    {
        public string SupplyInventoryId { get; set; }
    }
}
