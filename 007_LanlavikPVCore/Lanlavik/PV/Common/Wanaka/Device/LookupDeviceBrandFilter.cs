namespace Lanlavik.PV.Common.Wanaka.Device
{
    /// <summary>Filter of the Wanaka device brand lookup.</summary>
    public class LookupDeviceBrandFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
