/*
 * A LookupFilterBase<short> subclass that adds no members to its base.
 */
namespace Lanlavik.PV.Common.Action.Cuaderno
{
    public class LookupPhenologicalStageFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
