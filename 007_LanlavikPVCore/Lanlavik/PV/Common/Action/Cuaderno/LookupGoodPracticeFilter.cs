namespace Lanlavik.PV.Common.Action.Cuaderno
{
    /// <summary>Filter of the good practices of the Spanish field notebook: the ids asked for and a kind
    /// (<see cref="GoodPracticeKind.None"/>: every kind).</summary>
    public class LookupGoodPracticeFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
        public GoodPracticeKind GoodPracticeKind { get; set; }
    }
}
