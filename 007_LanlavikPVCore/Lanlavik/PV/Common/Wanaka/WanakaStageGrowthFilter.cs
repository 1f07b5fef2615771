namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>Filter of the lookup of the <see cref="WanakaStageGrowth"/> items a Wanaka order names.</summary>
    public class WanakaStageGrowthFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
