namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>Filter of the farms' benefit kind lookup.</summary>
    public class LookupFarmBenefitKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
