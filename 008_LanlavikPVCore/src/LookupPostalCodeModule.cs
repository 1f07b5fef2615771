using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Core.Location;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// The lookup of the postal codes of a postal address (the thirds' postal code, chosen by its city), keyed by the
    /// city's id: the cities the location provider gives for the lookup's filter (set by the screens' Initialize
    /// handlers), shown by their postal code.
    /// </summary>
    public class LookupPostalCodeModule : UICustomLookupModule<LookupPostalCodeModule, City, string, LocationFilter>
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
        /// The key of a city: its id.
        /// </summary>
        protected override string EntityToKey(City entity)
        {
            return entity.Id;
        }

        /// <summary>
        /// A postal code is shown with its city's name.
        /// </summary>
        protected override string ViewToText(EntityViewBase<City> view)
        {
            City city = view.Entity;
            return city == null ? string.Empty : city.PostalCode + " " + city.Name;
        }
    }
}
