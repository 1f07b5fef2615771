namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply risk phrase as the mobile synchronisation JSON carries it.</summary>
    public class JsonSupplyRiskPhrase
    {
        public string PhraseId { get; set; }

        public string SupplyId { get; set; }
    }
}
