namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A risk phrase (hazard statement) of the referential (PV.RiskPhrase).</summary>
    public class RiskPhrase
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Phrase { get; set; }

        /// <summary>Version of the phrase set the phrase belongs to.</summary>
        public Lanlavik.PV.Core.Supply.RiskAndSecurityPhraseVersions? Version { get; set; }

        public int? MixtureKind { get; set; }
    }
}
