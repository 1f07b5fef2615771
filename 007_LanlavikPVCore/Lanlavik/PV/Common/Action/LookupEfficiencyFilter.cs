/*
 * A LookupFilterBase<int> subclass that adds no members to its base.
 */
namespace Lanlavik.PV.Common.Action
{
    public class LookupEfficiencyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
