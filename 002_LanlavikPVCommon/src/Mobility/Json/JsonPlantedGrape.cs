namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A planted grape as the mobile synchronisation JSON carries it.</summary>
    public class JsonPlantedGrape
    {
        public string Id { get; set; }

        public string Surface { get; set; }

        public string Wkb { get; set; }

        public string SyncStatus { get; set; }
    }
}
