namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention as the mobile synchronisation JSON carries it.</summary>
    public class JsonIntervention
    {
        public string Id { get; set; }

        public string SyncStatus { get; set; }
    }
}
