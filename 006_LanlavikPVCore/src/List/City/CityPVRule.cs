/*
 * Sets up and validates cities. New cities get a Guid, the caller's country code and a visible
 * flag. CheckRequiredFields then adds ModifyInput violations, and which region fields it requires
 * depends on the TargetCountries value that the country code maps to.
 */
using System;

using Lanlavik.Data;
using Lanlavik.Data.Internal;

using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;

namespace Lanlavik.PV.Core.List.City
{
    public class CityPVRule
    {
        /// <summary>
        /// The businessResult argument is not used here.
        /// </summary>
        public void InitializeDefaultValues(CityPV newCity, string countryCode, BusinessResult businessResult)
        {
            newCity.Id = Guid.NewGuid();
            newCity.CountryCode = countryCode;
            newCity.IsVisible = 1;
        }

        public void CheckRequiredFields(CityPV city, BusinessResult businessResult)
        {
            // Country code, name and code treat whitespace-only values as missing. The violation
            // for the country code is filed under the property name CountryLocationId, not
            // CountryCode.
            if (string.IsNullOrEmpty(city.CountryCode) || string.IsNullOrEmpty(city.CountryCode.Trim()))
            {
                businessResult.EntitiesRef[city].PropertiesRef["CountryLocationId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.City.Message.CountryLocationIdRequired");
            }
            if (string.IsNullOrEmpty(city.Name) || string.IsNullOrEmpty(city.Name.Trim()))
            {
                businessResult.EntitiesRef[city].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.City.Message.NameRequired");
            }
            if (string.IsNullOrEmpty(city.Code) || string.IsNullOrEmpty(city.Code.Trim()))
            {
                businessResult.EntitiesRef[city].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.City.Message.CodeRequired");
            }
            // Region level 2 is required for every country except OTHERS, and level 1 for every
            // country except OTHERS, FRANCE and GERMANY. For example, a FRANCE city with both
            // region codes empty gets one violation, for level 2 only. These two checks use plain
            // IsNullOrEmpty, so a single space passes.
            if ((EnumHelper.GetValueOfEnum<TargetCountries>(city.CountryCode) != TargetCountries.OTHERS) && string.IsNullOrEmpty(city.RegionLevel2LocationCode))
            {
                businessResult.EntitiesRef[city].PropertiesRef["RegionLevel2LocationCode"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.City.Message.RegionLevel2LocationCodeRequired");
            }
            if (EnumHelper.GetValueOfEnum<TargetCountries>(city.CountryCode) != TargetCountries.OTHERS &&
                EnumHelper.GetValueOfEnum<TargetCountries>(city.CountryCode) != TargetCountries.FRANCE &&
                EnumHelper.GetValueOfEnum<TargetCountries>(city.CountryCode) != TargetCountries.GERMANY &&
                string.IsNullOrEmpty(city.RegionLevel1LocationCode))
            {
                businessResult.EntitiesRef[city].PropertiesRef["RegionLevel1LocationCode"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.City.Message.RegionLevel1LocationCodeRequired");
            }
        }
    }
}
