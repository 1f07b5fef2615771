namespace Lanlavik.PV.Common.Third.Farm.Cuaderno
{
    /// <summary>Filter of the lookup list (every item is offered).</summary>
    public class LookupAutonomousCommunityFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
    }
}
