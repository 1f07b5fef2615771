namespace Lanlavik.PV.Core.Location
{
    /// <summary>
    /// The fields of an address that <see cref="LocationHelper"/> keeps in step when the address's country, city or
    /// postal code's city changes: each one the input property of the address and the view that holds it (a field not
    /// given is left as it is).
    /// </summary>
    public abstract class AddressChangedArgs
    {
        public InputPropertyData<string> PostalCodePropertyData { get; set; }

        /// <summary>The city the postal code was chosen by.</summary>
        public InputPropertyData<string> PostalCodeCityIdPropertyData { get; set; }

        public InputPropertyData<string> CityPropertyData { get; set; }

        public InputPropertyData<string> CityCodePropertyData { get; set; }

        public InputPropertyData<string> CityIdPropertyData { get; set; }

        public InputPropertyData<string> RegionLevel2CodePropertyData { get; set; }

        public InputPropertyData<string> RegionLevel2PropertyData { get; set; }
    }

    /// <summary>
    /// The fields of an address set from its new city.
    /// </summary>
    public class CityIdChangedArgs : AddressChangedArgs
    {
    }

    /// <summary>
    /// The fields of an address set from the new city of its postal code.
    /// </summary>
    public class PostalCodeCityIdChangedArgs : AddressChangedArgs
    {
    }

    /// <summary>
    /// The fields of an address emptied when its country changes, its post office's among them.
    /// </summary>
    public class CountryCodeISOChangedArgs : AddressChangedArgs
    {
        public InputPropertyData<string> PostOfficeCedexPropertyData { get; set; }

        public InputPropertyData<string> PostOfficeCityIdPropertyData { get; set; }

        public InputPropertyData<string> PostOfficeCityPropertyData { get; set; }

        public InputPropertyData<string> PostOfficeNumberPropertyData { get; set; }

        public InputPropertyData<string> PostOfficePostalCodePropertyData { get; set; }

        public InputPropertyData<string> PostOfficePostalCodeCityIdPropertyData { get; set; }
    }
}
