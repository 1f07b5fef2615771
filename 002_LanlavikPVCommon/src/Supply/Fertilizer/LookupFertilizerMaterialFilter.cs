namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Filter of the fertilizer material lookup (the Spanish notebook's list, loaded whole).</summary>
    public class LookupFertilizerMaterialFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
