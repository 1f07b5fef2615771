using System;

namespace Lanlavik.PV.Common.Third.Company
{
    /// <summary>
    /// Flags of the postal address of a serialized company record: which address fields follow. The record carries
    /// them as a short word, which holds the first sixteen; the seventeenth (RegionCode) does not reach the reader.
    /// </summary>
    [Flags]
    public enum PostalAddressCompanyStreamContent
    {
        StreamedPostalAdressAddress = 1 << 0,
        StreamedPostalAdressAddressComplement = 1 << 1,
        StreamedPostalAdressCity = 1 << 2,
        StreamedPostalAdressCityCode = 1 << 3,
        StreamedPostalAdressCityId = 1 << 4,
        StreamedPostalAdressCountryCodeISO = 1 << 5,
        StreamedPostalAdressPostalCode = 1 << 6,
        StreamedPostalAdressPostalCodeCityId = 1 << 7,
        StreamedPostalAdressPostOfficeCedex = 1 << 8,
        StreamedPostalAdressPostOfficeCity = 1 << 9,
        StreamedPostalAdressPostOfficeCityId = 1 << 10,
        StreamedPostalAdressPostOfficeCityCode = 1 << 11,
        StreamedPostalAdressPostOfficeNumber = 1 << 12,
        StreamedPostalAdressPostOfficePostalCode = 1 << 13,
        StreamedPostalAdressPostOfficePostalCodeCityId = 1 << 14,
        StreamedPostalAdressRegion = 1 << 15,
        StreamedPostalAdressRegionCode = 1 << 16
    }
}
