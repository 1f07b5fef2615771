/*
 * Declares the location loaders. The city, country and level 1 and level 2 region loaders each
 * take their own filter and report through an out BusinessResult. The three map object id loaders
 * instead take ids or codes and write into a BusinessResult supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Location;
using Lanlavik.Progiciel.Data.PostalAddress;

namespace Lanlavik.PV.Core.Location
{
    /// <summary>Contract of LoadLocationService: the cities, regions and countries of the location lookups, and the map
    /// objects of countries and regions.</summary>
    public interface ILoadLocationService
    {
        CityPVCollection LoadCities(CityFilter filter, out BusinessResult businessResult);

        RegionLevel1Collection LoadRegionsLevel1(RegionLevel1Filter filter, out BusinessResult businessResult);

        CountryCollection LoadCountries(CountryFilter parameters, out BusinessResult businessResult);

        RegionLevel2Collection LoadRegionsLevel2(RegionLevel2Filter filter, out BusinessResult businessResult);

        /// <summary>
        /// Takes country ids as strings and returns map object Guids.
        /// </summary>
        List<Guid> LoadCountriesMapObjectId(List<string> countryIds, BusinessResult businessResult);

        /// <summary>
        /// Takes region codes together with a single countryCodeISO string, so each call is tied to
        /// one country code.
        /// </summary>
        List<Guid> LoadRegionsLevel2MapObjectIds(List<string> regionsLevel2Codes, string countryCodeISO, BusinessResult businessResult);

        List<Guid> LoadRegionsLevel1MapObjectIds(List<string> regionsLevel1Codes, string countryCodeISO, BusinessResult businessResult);
    }
}
