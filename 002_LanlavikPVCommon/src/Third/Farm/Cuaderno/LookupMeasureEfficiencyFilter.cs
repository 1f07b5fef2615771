namespace Lanlavik.PV.Common.Third.Farm.Cuaderno
{
    /// <summary>Filter of the lookup list (every item is offered).</summary>
    public class LookupMeasureEfficiencyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
    }
}
