/*
 * Int-keyed lookup filter that adds nothing to LookupFilterBase.
 */
namespace Lanlavik.PV.Common.Weather
{
    public class LookupWindDirectionFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
