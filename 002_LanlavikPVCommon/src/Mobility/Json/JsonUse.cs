namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A use as the mobile synchronisation JSON carries it.</summary>
    public class JsonUse
    {
        public string Id { get; set; }
    }
}
