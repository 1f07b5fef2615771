namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>Filter of the farms' benefit kind lookup.</summary>
    public class LookupFarmBenefitKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        /// <summary>The kinds not offered (those the farm's other benefits of the year already have).</summary>
        public System.Collections.Generic.HashSet<int> ExcludedIds { get; set; }
    }
}
