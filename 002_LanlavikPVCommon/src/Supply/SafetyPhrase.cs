namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A safety phrase (precautionary statement) of the referential (PV.SafetyPhrase).</summary>
    public class SafetyPhrase
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Phrase { get; set; }

        public Lanlavik.PV.Core.Supply.RiskAndSecurityPhraseVersions? Version { get; set; }
    }
}
