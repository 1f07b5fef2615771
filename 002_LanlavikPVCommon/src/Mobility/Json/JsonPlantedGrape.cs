namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A planted grape as the mobile synchronisation JSON carries it.</summary>
    public class JsonPlantedGrape
    {
        public string Id { get; set; }

        /// <summary>The surface, in the plot surface unit on the device (the reference unit once converted).</summary>
        public decimal? Surface { get; set; }

        public string Wkb { get; set; }

        public string SyncStatus { get; set; }
    }
}
