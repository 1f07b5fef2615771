namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>Filter of the DVP kind lookup: the kinds asked for by id (IdsToLoad), or every one.</summary>
    public class LookupDvpKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
