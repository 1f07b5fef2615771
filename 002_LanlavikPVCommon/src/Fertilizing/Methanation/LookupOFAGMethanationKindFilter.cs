namespace Lanlavik.PV.Common.Fertilizing.Methanation
{
    public class LookupOFAGMethanationKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
    }
}
