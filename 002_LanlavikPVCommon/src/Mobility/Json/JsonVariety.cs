namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A variety as the mobile synchronisation JSON carries it.</summary>
    public class JsonVariety
    {
        public string Id { get; set; }
    }
}
