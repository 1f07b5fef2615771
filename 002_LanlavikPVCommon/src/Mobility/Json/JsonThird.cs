namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A third as the mobile synchronisation JSON carries it.</summary>
    public class JsonThird
    {
        public string Id { get; set; }
    }
}
