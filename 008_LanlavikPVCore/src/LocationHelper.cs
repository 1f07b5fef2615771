using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Core.Location;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// Set-up shared by the city lookups of the screens, and the address fields kept in step when the country, the city
    /// or the postal code's city of an address changes.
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

        /// <summary>
        /// Prepares the filter of a postal code lookup: the postal codes are looked up in the address's country unless
        /// the filter already names one, from the postal code typed unless the filter already holds one.
        /// </summary>
        public static void LookupPostalCodeInitialize(string countryCode, string postalCode, LocationFilter filter)
        {
            if (filter == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(filter.CountryCodeISO) && !string.IsNullOrEmpty(countryCode))
            {
                filter.CountryCodeISO = countryCode;
            }
            if (string.IsNullOrEmpty(filter.PostalCode))
            {
                filter.PostalCode = postalCode;
            }
        }

        /// <summary>
        /// The country of an address changed: its postal code, city, region and post office fields, which belong to the
        /// old country, are emptied.
        /// </summary>
        public static void CountryCodeIsoChanged(CountryCodeISOChangedArgs args)
        {
            foreach (InputPropertyData<string> propertyData in new[] { args.PostalCodePropertyData, args.PostalCodeCityIdPropertyData,
                args.CityCodePropertyData, args.CityIdPropertyData, args.CityPropertyData, args.RegionLevel2CodePropertyData,
                args.RegionLevel2PropertyData, args.PostOfficeCedexPropertyData, args.PostOfficeCityIdPropertyData,
                args.PostOfficeCityPropertyData, args.PostOfficeNumberPropertyData, args.PostOfficePostalCodePropertyData,
                args.PostOfficePostalCodeCityIdPropertyData })
            {
                SetValue(propertyData, null);
            }
        }

        /// <summary>
        /// The city of an address changed: its name, code and region are copied to the address, its postal code too
        /// (with the postal code's city) when the address has none or another city's. A city id the location provider
        /// does not know changes nothing.
        /// </summary>
        public static void CityIdChanged(IUIModule module, string cityId, string postalCode, string cityCode, CityIdChangedArgs args, ref BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            City city = GetCity(module, cityId, businessResult);
            if (city == null)
            {
                return;
            }
            SetValue(args.CityPropertyData, city.Name);
            SetValue(args.CityCodePropertyData, city.Code);
            if (string.IsNullOrEmpty(postalCode) || cityCode != city.Code)
            {
                SetValue(args.PostalCodePropertyData, city.PostalCode);
                SetValue(args.PostalCodeCityIdPropertyData, city.Id);
            }
            SetValue(args.RegionLevel2CodePropertyData, city.RegionLevel2Code);
            SetValue(args.RegionLevel2PropertyData, city.RegionLevel2Name);
        }

        /// <summary>
        /// The city of an address's postal code changed: its postal code, and the city itself with its code and region
        /// when the address has none or another one, are copied to the address. A city id the location provider does
        /// not know changes nothing.
        /// </summary>
        public static void PostalCodeCityIdChanged(IUIModule module, string postalCodeCityId, string countryCodeISO, string cityName, string cityCode, PostalCodeCityIdChangedArgs args, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            City city = GetCity(module, postalCodeCityId, businessResult);
            if (city == null)
            {
                return;
            }
            SetValue(args.PostalCodePropertyData, city.PostalCode);
            if (string.IsNullOrEmpty(cityName) || cityCode != city.Code)
            {
                SetValue(args.CityPropertyData, city.Name);
                SetValue(args.CityCodePropertyData, city.Code);
                SetValue(args.CityIdPropertyData, city.Id);
                SetValue(args.RegionLevel2CodePropertyData, city.RegionLevel2Code);
                SetValue(args.RegionLevel2PropertyData, city.RegionLevel2Name);
            }
        }

        /// <summary>
        /// The city of that id through the module's location provider (null for no id), its violations merged.
        /// </summary>
        private static City GetCity(IUIModule module, string cityId, BusinessResult businessResult)
        {
            if (string.IsNullOrEmpty(cityId))
            {
                return null;
            }
            City city = module.InstanceFor(LocationDataProvider.AppDescription).GetCity(new LocationFilter { CityId = cityId }, out BusinessResult cityResult);
            businessResult.Merge(cityResult);
            return city;
        }

        /// <summary>
        /// Sets the property given on its view (nothing when none is given).
        /// </summary>
        private static void SetValue(InputPropertyData<string> propertyData, string value)
        {
            if (propertyData != null && propertyData.Property != null && propertyData.PropertyOwnerView != null)
            {
                propertyData.Property.SetValue(propertyData.PropertyOwnerView, value, PropertyChangeTrigger.None);
            }
        }
    }
}
