namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Risk and safety phrases of a supply.</summary>
    public class RiskAndSafetyPhrasesDescription
    {
        public System.Collections.Generic.IList<RiskPhrase> RiskPhrases { get; set; } = new RiskPhraseCollection();

        public SafetyPhraseCollection SafetyPhrases { get; set; } = new SafetyPhraseCollection();

        /// <summary>The codification the phrases are written in (R and S phrases, or H and P statements).</summary>
        public Lanlavik.PV.Core.Supply.RiskAndSecurityPhraseVersions? RiskAndSafetyPhrasesVersion { get; set; }
    }
}
