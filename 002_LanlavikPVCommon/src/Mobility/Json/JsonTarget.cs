namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A target as the mobile synchronisation JSON carries it.</summary>
    public class JsonTarget
    {
        public string Id { get; set; }
    }
}
