namespace Lanlavik.PV.Common.Action.Cuaderno
{
    /// <summary>A good practice of the Spanish field notebook as the lists show it.</summary>
    public class LookupGoodPractice
    {
        public short Id { get; set; }

        public string ShortName { get; set; }

        public GoodPracticeKind GoodPracticeKind { get; set; }

        /// <summary>The label of the kind, as the lookup shows it (set on load).</summary>
        public string GoodPracticeKindLabel { get; set; }
    }
}
