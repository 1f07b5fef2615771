namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A seed origin as the mobile synchronisation JSON carries it.</summary>
    public class JsonSeedOrigin
    {
        public string Id { get; set; }
    }
}
