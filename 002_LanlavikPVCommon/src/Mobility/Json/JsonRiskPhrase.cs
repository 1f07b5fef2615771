namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A risk phrase as the mobile synchronisation JSON carries it.</summary>
    public class JsonRiskPhrase
    {
        public string Id { get; set; }
    }
}
