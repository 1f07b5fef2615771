namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A burying delay as the mobile synchronisation JSON carries it.</summary>
    public class JsonBuryingDelay
    {
        public string Id { get; set; }
    }
}
