namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>Filter of the lookup of the <see cref="WanakaOrganicIntakeFreq"/> items a Wanaka order names.</summary>
    public class WanakaOrganicIntakeFreqFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
