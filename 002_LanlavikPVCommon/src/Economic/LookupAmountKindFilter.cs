namespace Lanlavik.PV.Common.Economic
{
    /// <summary>Filter of the amount kinds of a lookup list (the ids to load are the base's, read when the loading level
    /// is LoadedFromId).</summary>
    public class LookupAmountKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
