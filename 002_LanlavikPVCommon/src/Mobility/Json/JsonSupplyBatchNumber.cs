namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply batch number as the mobile synchronisation JSON carries it.</summary>
    public class JsonSupplyBatchNumber
    {
        public string Id { get; set; }

        public string SyncStatus { get; set; }
    }
}
