namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A seed as the mobile synchronisation JSON carries it.</summary>
    public class JsonSeed
    {
        public string BotanicalSpeciesId { get; set; }

        public decimal DoseGrainCount { get; set; }

        public string SeedOriginId { get; set; }

        public string SupplyId { get; set; }
    }
}
