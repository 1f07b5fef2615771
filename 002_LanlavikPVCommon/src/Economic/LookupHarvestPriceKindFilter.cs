namespace Lanlavik.PV.Common.Economic
{
    /// <summary>Filter of the harvest price kinds of a lookup list (their ids are shorts).</summary>
    public class LookupHarvestPriceKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
