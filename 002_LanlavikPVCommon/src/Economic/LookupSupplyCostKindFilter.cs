namespace Lanlavik.PV.Common.Economic
{
    /// <summary>Filter of the supply cost kinds of a lookup list.</summary>
    public class LookupSupplyCostKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
