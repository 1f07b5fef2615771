namespace Lanlavik.PV.Common.Economic
{
    public class LookupHarvestPriceKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
    }
}
