namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A risk phrase (hazard statement) of the referential (PV.RiskPhrase).</summary>
    public class RiskPhrase
    {
        public System.Guid Id { get; set; }

        public string Code { get; set; }

        public string Phrase { get; set; }

        /// <summary>Version of the phrase set the phrase belongs to.</summary>
        public int Version { get; set; }

        public int? MixtureKind { get; set; }
    }
}
