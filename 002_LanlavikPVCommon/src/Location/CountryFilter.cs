using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Location
{
    /// <summary>Filter of the countries: by ISO codes (IdsToLoad), every country at the ByCountryCodeISO level.</summary>
    public class CountryFilter : LookupFilterBase<string>
    {
    }
}
