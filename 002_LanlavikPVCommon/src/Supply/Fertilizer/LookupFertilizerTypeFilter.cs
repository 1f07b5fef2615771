namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Filter of the fertilizer type lookup (the Spanish notebook's list, loaded whole).</summary>
    public class LookupFertilizerTypeFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
