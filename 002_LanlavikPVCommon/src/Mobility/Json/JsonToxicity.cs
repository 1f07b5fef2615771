namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A toxicity as the mobile synchronisation JSON carries it.</summary>
    public class JsonToxicity
    {
        public string Id { get; set; }
    }
}
