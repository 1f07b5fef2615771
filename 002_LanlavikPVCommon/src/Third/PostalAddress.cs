using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>A postal address of a third party.</summary>
    public class PostalAddress
    {
        public Guid Id { get; set; }

        /// <summary>ISO code of the country.</summary>
        public string CountryCodeISO { get; set; }
    

        public string Address { get; set; }

        public string AddressComplement { get; set; }

        public string City { get; set; }

        public string CityCode { get; set; }

        public string CityId { get; set; }

        public string PostalCode { get; set; }

        public string PostalCodeCityId { get; set; }

        public string PostOfficeNumber { get; set; }

        public string PostOfficeCedex { get; set; }

        public string PostOfficeCity { get; set; }

        public string PostOfficeCityCode { get; set; }

        public string PostOfficeCityId { get; set; }

        public string PostOfficePostalCode { get; set; }

        public string PostOfficePostalCodeCityId { get; set; }

        public string Region { get; set; }

        public string RegionCode { get; set; }
    }
}
