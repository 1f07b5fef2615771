namespace Lanlavik.PV.Common.Third.Farm.PLVH
{
    /// <summary>Filter of the lookup list: the loading level and what the user typed.</summary>
    public class LookupFarmModeFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {

    }
}
