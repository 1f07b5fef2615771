namespace Lanlavik.PV.Common.Economic
{
    public class LookupSupplyCostKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
    }
}
