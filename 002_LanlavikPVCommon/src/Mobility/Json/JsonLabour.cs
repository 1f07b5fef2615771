namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A labour as the mobile synchronisation JSON carries it.</summary>
    public class JsonLabour
    {
        public string Id { get; set; }
    }
}
