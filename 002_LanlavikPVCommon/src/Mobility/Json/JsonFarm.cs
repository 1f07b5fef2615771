namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A farm as the mobile synchronisation JSON carries it.</summary>
    public class JsonFarm
    {
        public string Id { get; set; }
    }
}
