// Stand-in for the framework's filter of a postal address lookup (Lanlavik.Progiciel.Data.PostalAddress.LocationFilter):
// the parts of an address a city is looked up by. Codes and names are matched from their start, the region codes and
// the country exactly; an empty part does not filter. A city may be asked by its id; the product adds a filter of its
// own (CustomFilter).
namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class LocationFilter
    {
        public string CityId { get; set; }

        public string CityCode { get; set; }

        /// <summary>The start of the city's name.</summary>
        public string City { get; set; }

        public string PostalCode { get; set; }

        public string RegionLevel1Code { get; set; }

        /// <summary>The start of the first-level region's name.</summary>
        public string RegionLevel1 { get; set; }

        public string RegionLevel2Code { get; set; }

        /// <summary>The start of the level 2 region's name, or its exact code.</summary>
        public string RegionLevel2 { get; set; }

        public string CountryCodeISO { get; set; }

        /// <summary>The product's own filter of the lookup.</summary>
        public object CustomFilter { get; set; }
    }
}
