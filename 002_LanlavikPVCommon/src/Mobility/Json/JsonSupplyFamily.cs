namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply family as the mobile synchronisation JSON carries it.</summary>
    public class JsonSupplyFamily
    {
        public string Id { get; set; }
    }
}
