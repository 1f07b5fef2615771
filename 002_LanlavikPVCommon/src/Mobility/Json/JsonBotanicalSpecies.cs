namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A botanical species as the mobile synchronisation JSON carries it.</summary>
    public class JsonBotanicalSpecies
    {
        public string Id { get; set; }
    }
}
