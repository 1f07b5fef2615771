using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// Set-up shared by the city lookups of the screens.
    /// </summary>
    public static class LocationHelper
    {
        /// <summary>
        /// Prepares the filter of a city lookup opened from a module: the cities are looked up in the country given (the
        /// solution's, the farm's or the third's) unless the filter already names one. The two texts that follow are
        /// the caller's own context of the lookup (a region, a department, a search), which the filter's criteria
        /// already carry where the caller set them.
        /// </summary>
        public static void LookupCityInitialize(IUIModule module, string countryCode, string context1, string context2, LocationFilter filter)
        {
            if (filter == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(filter.CountryCodeISO) && !string.IsNullOrEmpty(countryCode))
            {
                filter.CountryCodeISO = countryCode;
            }
        }
    }
}
