namespace Lanlavik.PV.Common.Third.Farm.PLVH
{
    /// <summary>Filter of the lookup list: the loading level and what the user typed.</summary>
    public class LookupCommunityFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public LoadingLevel LoadingLevel { get; set; }

        public string FilterValue { get; set; }
    }
}
