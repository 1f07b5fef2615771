using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Core.Location;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// The lookup of the cities of a postal address (the farms', islets', plots', cadastral plots', spreading units',
    /// thirds' cities and the business filters' city lists), keyed by the city's id. The cities are those the location
    /// provider gives for the lookup's filter (its product filter, <see cref="Lanlavik.PV.Common.Location.LocationPVFilter"/>,
    /// set by the screens' Initialize handlers) and the text typed.
    /// </summary>
    public class LookupCityModule : UICustomLookupModule<LookupCityModule, City, string, LocationFilter>
    {
        /// <summary>
        /// The cities of the filter and of the text typed (none when the provider gives none).
        /// </summary>
        protected override IEnumerable<City> LoadEntities()
        {
            BusinessResult businessResult;
            List<City> cities = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCities(Params.Entity, FilterParams, out businessResult);
            CheckBusinessResult(businessResult);
            return cities ?? new List<City>();
        }

        /// <summary>
        /// The city of that id, read through the provider when it is not among the cities loaded.
        /// </summary>
        protected override City KeyToEntity(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            City city = base.KeyToEntity(key);
            if (city != null)
            {
                return city;
            }
            BusinessResult businessResult;
            city = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter { CityId = key, CustomFilter = Params.Entity.CustomFilter }, out businessResult);
            CheckBusinessResult(businessResult);
            return city;
        }

        /// <summary>
        /// The key of a city: its id.
        /// </summary>
        protected override string EntityToKey(City entity)
        {
            return entity.Id;
        }

        /// <summary>
        /// A city is shown by its name and postal code.
        /// </summary>
        protected override string ViewToText(EntityViewBase<City> view)
        {
            City city = view.Entity;
            if (city == null)
            {
                return string.Empty;
            }
            return string.IsNullOrEmpty(city.PostalCode) ? city.Name : city.Name + " (" + city.PostalCode + ")";
        }
    }
}
