namespace Lanlavik.PV.Common.Third.Farm.PLVH
{
    /// <summary>Filter of the lookup list: the loading level, what the user typed and the kinds already chosen.</summary>
    public class LookupCommunityFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {

    }
}
