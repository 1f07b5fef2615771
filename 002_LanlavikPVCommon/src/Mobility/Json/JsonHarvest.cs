namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A harvest as the mobile synchronisation JSON carries it.</summary>
    public class JsonHarvest
    {
        public string Id { get; set; }
    }
}
