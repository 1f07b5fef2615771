/*
 * Supplies lookup values for city names. It fetches cities from the location data provider using
 * the entity's location filter plus the lookup filter parameters, then returns their names.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Progiciel.Data.PostalAddress;

namespace Lanlavik.PV.Core.List.City
{
    /// <summary>
    /// Module de lookup sur le nom d'une ville
    /// </summary>
    public class LookupCityNameModule : LookupValueModule<LookupCityNameModule, string, CityFilter>
    {
        protected override IEnumerable<string> LoadData()
        {
            BusinessResult businessResult;
            IEnumerable<Lanlavik.Progiciel.Data.PostalAddress.City> cityModule = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCities(Params.Entity.LocationFilter, FilterParams, out businessResult);
            if (cityModule!=null)
            {
                // Distinct drops repeated names, so two cities both named "Arles" give one entry.
                return cityModule.Select(s => s.Name).Distinct();

            }
            // A null result from the provider yields an empty list rather than null.
            return new List<string>();
        }
    }
}
