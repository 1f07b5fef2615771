namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A burying mode as the mobile synchronisation JSON carries it.</summary>
    public class JsonBuryingMode
    {
        public string Id { get; set; }
    }
}
