namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    public class LookupFertiCeilingFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
    }
}
