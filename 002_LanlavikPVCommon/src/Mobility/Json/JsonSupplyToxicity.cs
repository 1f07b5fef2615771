namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply toxicity as the mobile synchronisation JSON carries it.</summary>
    public class JsonSupplyToxicity
    {
        public string SupplyId { get; set; }

        public string ToxicityId { get; set; }
    }
}
