/*
 * Int-keyed lookup filter that adds nothing to LookupFilterBase.
 */
namespace Lanlavik.PV.Common.Weather
{
    public class LookupWeatherKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
