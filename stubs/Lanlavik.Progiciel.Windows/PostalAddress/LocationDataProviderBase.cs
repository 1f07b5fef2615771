// Stand-in for the maker's framework class Lanlavik.Progiciel.PostalAddress.LocationDataProviderBase and its contracts: the
// provider of the places a postal address is made of (countries, first- and second-level regions, cities), which the
// address lookups read. The product's provider says where they come from; the base gives what the framework gives on
// its own: no region or city made up for what the user types, none of them custom, and the lookup's search of cities.
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.Progiciel.Data.PostalAddress;

namespace Lanlavik.Progiciel.PostalAddress
{
    /// <summary>The countries of the addresses.</summary>
    public interface ICountryDataProvider
    {
        List<Country> GetCountries(QueryParamsBase queryParams, out BusinessResult br);

        Country GetCountry(string countryCodeISO, out BusinessResult br);
    }

    /// <summary>The first-level regions of a country.</summary>
    public interface IRegionLevel1DataProvider
    {
        List<RegionLevel1> GetRegionsLevel1(LocationFilter filter, QueryParamsBase queryParams, out BusinessResult br);

        RegionLevel1 GetRegionLevel1(LocationFilter filter, out BusinessResult br);
    }

    /// <summary>The second-level regions (the French departments).</summary>
    public interface IRegionLevel2DataProvider
    {
        List<RegionLevel2> GetRegionsLevel2(LocationFilter filter, QueryParamsBase queryParams, out BusinessResult br);

        RegionLevel2 GetRegionLevel2(LocationFilter filter, out BusinessResult br);

        RegionLevel2 CreateRegionLevel2(RegionLevel2 proposedRegionLevel2);
    }

    public abstract class LocationDataProviderBase : BusinessDataProviderBase, ICountryDataProvider, IRegionLevel1DataProvider, IRegionLevel2DataProvider
    {
        /// <summary>The kinds of places the addresses of the country are made of.</summary>
        public abstract LocationKinds GetLocationKindsForCountry(string countryCodeISO);

        public abstract List<Country> GetCountries(QueryParamsBase queryParams, out BusinessResult br);

        public abstract Country GetCountry(string countryCodeISO, out BusinessResult br);

        /// <summary>The country of the ISO code, with what its load reports.</summary>
        public BusinessResult<Country> GetCountry(string countryCodeISO)
        {
            var result = new BusinessResult<Country>();
            result.Value = GetCountry(countryCodeISO, out BusinessResult br);
            result.Merge(br);
            return result;
        }

        public abstract List<RegionLevel1> GetRegionsLevel1(LocationFilter filter, QueryParamsBase queryParams, out BusinessResult br);

        public abstract RegionLevel1 GetRegionLevel1(LocationFilter filter, out BusinessResult br);

        public abstract List<RegionLevel2> GetRegionsLevel2(LocationFilter filter, QueryParamsBase queryParams, out BusinessResult br);

        public abstract RegionLevel2 GetRegionLevel2(LocationFilter filter, out BusinessResult br);

        /// <summary>The cities of the filter, of the text typed when a query is given.</summary>
        public abstract List<City> GetCities(LocationFilter filter, QueryParamsBase queryParams, out BusinessResult br);

        public abstract City GetCity(LocationFilter filter, out BusinessResult br);

        /// <summary>The city the filter names, in a result holding the violations of its load.</summary>
        public BusinessResult<City> GetCity(LocationFilter filter)
        {
            City city = GetCity(filter, out BusinessResult br);
            var result = new BusinessResult<City>();
            result.Merge(br);
            if (result.IsSuccess)
                result.Value = city;
            return result;
        }

        /// <summary>A second-level region the user typed, made by the provider; null when the provider makes none.</summary>
        public virtual RegionLevel2 CreateRegionLevel2(RegionLevel2 proposedRegionLevel2)
        {
            return null;
        }

        /// <summary>A city of a postal code the user typed, made by the provider; null when the provider makes none.</summary>
        public virtual City CreatePostalCodeCity(City proposedCity)
        {
            return null;
        }

        /// <summary>Whether the city lookup of an address of the country is plain text: the country's places hold no city to pick.</summary>
        public virtual bool IsCityLookupDisplayModeTextOnly(string countryCodeISO)
        {
            return (GetLocationKindsForCountry(countryCodeISO) & LocationKinds.City) == 0;
        }

        /// <summary>Whether the second-level region lookup of the country is plain text: the country's places hold no such region to pick.</summary>
        public virtual bool IsRegionLevel2LookupDisplayModeTextOnly(string countryCodeISO)
        {
            return (GetLocationKindsForCountry(countryCodeISO) & LocationKinds.RegionLevel2) == 0;
        }

        /// <summary>Whether the city is one the user made (not of the referential); none is by default.</summary>
        public virtual bool IsCustomCity(City city)
        {
            return false;
        }

        /// <summary>
        /// The cities of the text typed in a city lookup (any place's), and, as autocompletion, the name of the first one
        /// starting with it. The violations of the search are kept out of the lookup unless the options ask for them.
        /// </summary>
        public virtual IEnumerable<City> FilterCities(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            string criteria = Convert.ToString(param?.Criteria) ?? string.Empty;
            List<City> cities = GetCities(new LocationFilter(), param, out BusinessResult br) ?? new List<City>();
            if (options != null && options.WithErrorMessage && br != null && br.HasViolations())
            {
                throw new BusinessResultException(br);
            }
            autocompletion = cities.Select(city => city.Name).FirstOrDefault(name => name != null && name.StartsWith(criteria, StringComparison.CurrentCultureIgnoreCase));
            return cities;
        }
    }
}
