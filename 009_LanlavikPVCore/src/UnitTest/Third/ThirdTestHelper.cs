/*
 * Test helpers for third-party records. They generate identification digit strings, pick random
 * countries, regions, cities and third parties through the inherited lookup picker, and fill a
 * third's description view and postal address as a simulated user would. InputContactInformations
 * fills the address through FillAddress first and then the contact fields, pausing with
 * ApplyThinkTime before each assignment. FillAddress asks the location data provider which
 * location kinds the chosen country supports. From those flags, and from whether the country is
 * FR, it chooses between lookup-driven and free-text city, region and post office fields.
 */
#region

using System;
using System.Globalization;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Third;
using Lanlavik.Windows.Data;

#endregion

using PropertyDescription = Lanlavik.Windows.Data.PropertyDescription;
namespace Lanlavik.PV.Core.UnitTest.Third
{
    public class ThirdTestHelper : UILoadTestHelper
    {
        /// <summary>
        /// The string's length depends on the country: 14 characters for FR, 10 for BE and 20 for
        /// any other country. Each random digit comes from random.Next(0, 9), whose upper bound is
        /// exclusive, so digits range from 0 to 8. A new Random is created on every call.
        /// </summary>
        public static string GetRandomSiret(string countryCodeISO)
        {
            TargetCountries countryKind = countryCodeISO.GetValueOfEnum<TargetCountries>();
            string siret = string.Empty;
            Random random = new Random();

            // http://fr.wikipedia.org/wiki/Num%C3%A9ro_de_SIREN
            switch (countryKind)
            {
                case TargetCountries.FR:
                    int cumulFive = 0;
                    // The first eight digits form the base, and each one is added to cumulFive
                    // after weighting. For example, a 7 at position 0 is doubled to 14 and then
                    // reduced by 9 to 5.
                    for (int i = 0; i < 8; i++)
                    {
                        int randomInteger = random.Next(0, 9);
                        siret += randomInteger.ToString(CultureInfo.InvariantCulture);

                        // (i + 1) % 2 is 1 for even i and 0 for odd i. The factor therefore
                        // alternates 2, 1, 2, 1, doubling the digits at positions 0, 2, 4 and 6.
                        int doubledDigit = randomInteger * (1 + (i + 1) % 2);
                        if (doubledDigit >= 10)
                        {
                            doubledDigit -= 9;
                        }

                        cumulFive += doubledDigit;
                    }

                    siret += "0000"; // NIC pour Numéro Interne de Classement

                    // cumulFive % 10 lies in 0..9, so this value lies in 1..10. For cumulFive 43
                    // it is 7, and for cumulFive 40 it is 10.
                    int cumulFiveDivResiduel = 10 - cumulFive % 10;

                    // Values 3..10 are appended as two digits: midle, then residuel. The division
                    // by 3 is integer division, so 7 gives midle 2 and residuel 3, appending "23",
                    // and 10 gives midle 3 and residuel 4, appending "34".
                    if (cumulFiveDivResiduel > 2)
                    {
                        double midle = Math.Floor(Convert.ToDouble(cumulFiveDivResiduel/3));
                        double residuel = cumulFiveDivResiduel - 2 * midle;
                        siret += midle.ToString(CultureInfo.InvariantCulture) +
                                 residuel.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Only values 1 and 2 reach this branch. The integer 48 plus the value is
                        // converted to text, so 1 appends "49" and 2 appends "50", keeping the FR
                        // result at 14 characters.
                        siret += (48 + cumulFiveDivResiduel).ToString();
                    }

                    break;

                // BE and every other country get plain random digits with no weighted sum.
                case TargetCountries.BE:
                    for (int i = 0; i < 10; i++)
                    {
                        siret += random.Next(0, 9).ToString();
                    }

                    break;

                default:
                    for (int i = 0; i < 20; i++)
                    {
                        siret += random.Next(0, 9).ToString();
                    }

                    break;
            }

            return siret;
        }

        /// <summary>
        /// thinkTime is applied before each assignment, while useThinkTime is only forwarded to
        /// FillAddress. Fax is copied from Telephone, so it must be set after Telephone. UrlAddress
        /// is written only when isUrlAddressEnabled is true.
        /// </summary>
        public static void InputContactInformations(ThirdDescriptionView thirdDescriptionView,
                                                    Lanlavik.Windows.Data.Internal.IUIModule provider, bool isUrlAddressEnabled, bool useThinkTime, int thinkTime)
        {
            FillAddress(thirdDescriptionView.PostalAddress, provider, useThinkTime, thinkTime);

            ApplyThinkTime(thinkTime);
            thirdDescriptionView.Telephone = "0123456789";

            ApplyThinkTime(thinkTime);
            thirdDescriptionView.Fax = thirdDescriptionView.Telephone;

            ApplyThinkTime(thinkTime);
            thirdDescriptionView.Email = "monemail@societe.example";

            if (isUrlAddressEnabled)
            {
                ApplyThinkTime(thinkTime);
                thirdDescriptionView.UrlAddress = "www.societe.example";
            }

            ApplyThinkTime(thinkTime);
            thirdDescriptionView.Comment = "Mon commentaire";
        }

        /// <summary>
        /// Both the view and the provider are checked for null before BeginEdit opens the view's
        /// edit and before any field changes.
        /// </summary>
        protected static void FillAddress(PostalAddressView postalAddressView, Lanlavik.Windows.Data.Internal.IUIModule provider, bool useThinkTime, int thinkTime)
        {
            ParameterHelper.CheckNullParameter(postalAddressView, "postalAddressView");
            ParameterHelper.CheckNullParameter(provider, "provider");

            // Adresse
            ApplyThinkTime(thinkTime);
            postalAddressView.BeginEdit();

            // The country is chosen through the CountryCodeISO property's lookup, and errors on
            // the view are then analyzed. The code is written to the entity directly rather than
            // through a view property.
            string countryKind = GetRandomCountryCode(PostalAddressView.CountryCodeISOProperty, postalAddressView, provider);
            AnalyzeErrors(postalAddressView);
            postalAddressView.Entity.CountryCodeISO = countryKind;

            ApplyThinkTime(thinkTime);
            postalAddressView.Address = "Ma première ligne d'adresse";

            ApplyThinkTime(thinkTime);
            postalAddressView.AddressComplement = "Ma deuxième ligne d'adresse";

            var targetCountry = countryKind.EnumValueOf<TargetCountries>();
            // LocationKinds is tested as flags with a bitwise AND. A country can therefore support
            // both cities and second-level regions.
            LocationKinds countryLocationKinds = ((LocationDataProvider)provider.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription)).GetLocationKindsForCountry(countryKind);

            RegionLevel2 regionLevel2 = null;

            if ((countryLocationKinds & LocationKinds.City) == LocationKinds.City)
            {
                // If the lookup returns no city, the city, postal code and CityId stay unset.
                City city = GetRandomCity(PostalAddressView.CityIdProperty, postalAddressView, provider);
                AnalyzeErrors(postalAddressView);
                if (city != null)
                {
                    ApplyThinkTime(thinkTime * 4);

                    // The args bind city, postal code, region code and region name to this view's
                    // properties for CityIdChanged. result starts as null and is filled through
                    // ref before HasViolations is read, and any errors are passed to AssertTest.
                    var args = new CityIdChangedArgs();
                    args.CityPropertyData = new InputPropertyData<string> { Property = PostalAddressView.CityProperty, PropertyOwnerView = postalAddressView };
                    args.PostalCodePropertyData = new InputPropertyData<string> { Property = PostalAddressView.PostalCodeProperty, PropertyOwnerView = postalAddressView };
                    args.RegionLevel2CodePropertyData = new InputPropertyData<string> { Property = PostalAddressView.RegionCodeProperty, PropertyOwnerView = postalAddressView };
                    args.RegionLevel2PropertyData = new InputPropertyData<string> { Property = PostalAddressView.RegionProperty, PropertyOwnerView = postalAddressView };

                    BusinessResult result = null;
                    LocationHelper.CityIdChanged(provider, city.Code, city.PostalCode, 
                        postalAddressView.CityId, args, ref result);

                    if (result.HasViolations())
                    {
                        AssertTest(result.Violations.Errors());
                    }
                    
                    ApplyThinkTime(thinkTime);
                    // CityId is assigned only after the change handler has run and its result has
                    // been checked.
                    postalAddressView.CityId = city.Id;
                }
            }
            else
            {
                ApplyThinkTime(thinkTime);
                postalAddressView.City = "Ma ville";

                ApplyThinkTime(thinkTime);
                postalAddressView.PostalCode = "00000";
            }

            // Second-level regions come from the lookup only for countries other than FR that
            // support them. Otherwise regionLevel2 becomes an empty instance and Region gets free
            // text.
            if ((countryLocationKinds & LocationKinds.RegionLevel2) == LocationKinds.RegionLevel2 &&
                targetCountry != TargetCountries.FR)
            {
                regionLevel2 = GetRandomRegionLevel2(PostalAddressView.RegionCodeProperty, postalAddressView, provider);
                AnalyzeErrors(postalAddressView);
                ApplyThinkTime(thinkTime);
                postalAddressView.RegionCode = regionLevel2.Code;

                ApplyThinkTime(thinkTime);
                postalAddressView.Region = regionLevel2.Name;
            }
            else
            {
                regionLevel2 = new RegionLevel2();
                ApplyThinkTime(thinkTime);
                postalAddressView.Region = "Mon département";
            }

            // Post office fields are filled only for FR. A second random city pick supplies the
            // post office city id, name and postal code, or free text is used when cities are not
            // supported. A cedex value is then set.
            if (targetCountry == TargetCountries.FR)
            {
                if ((countryLocationKinds & LocationKinds.City) == LocationKinds.City)
                {
                    City city = GetRandomCity(PostalAddressView.CityIdProperty, postalAddressView, provider);
                    AnalyzeErrors(postalAddressView);
                    if (city != null)
                    {
                        ApplyThinkTime(thinkTime);
                        postalAddressView.PostOfficeCityId = city.Id;

                        ApplyThinkTime(thinkTime);
                        postalAddressView.PostOfficeCity = city.Name;

                        ApplyThinkTime(thinkTime);
                        postalAddressView.PostOfficePostalCode = city.PostalCode;
                    }
                }
                else
                {
                    ApplyThinkTime(thinkTime);
                    postalAddressView.PostOfficeCity = "Ma ville BP";

                    ApplyThinkTime(thinkTime);
                    postalAddressView.PostOfficePostalCode = "00000";
                }

                ApplyThinkTime(thinkTime);
                postalAddressView.PostOfficeCedex = "Mon cedex";
            }

            // PostOfficeNumber is set for every country, after all the other address fields.
            ApplyThinkTime(thinkTime);
            postalAddressView.PostOfficeNumber = "Ma boite postale";
        }

        public static JuridicalStatusKinds GetRandomJuridicalStatusCode()
        {
            return GetRandomEnumValue<JuridicalStatusKinds>();
        }

        public static string GetRandomCountryCode(PropertyDescription.InputPropertyDescriptor selectionProperty,
                                                  object selectionPropertySource, IObjectProvider provider)
        {
            // The Country lookup result only decides between returning a code and returning null.
            // The enum value drawn next is overwritten, so whenever any country is found the
            // returned code is FR's string value.
            Country randomCountry = GetRandomLookupItem<Country>("CountryKind", selectionProperty,
                                                                 selectionPropertySource, provider);

            if (randomCountry != null)
            {
                TargetCountries countryKind = GetRandomEnumValue<TargetCountries>();
                countryKind = TargetCountries.FR;
                return countryKind.StringValueOf();
            }

            return null;
        }

        /// <summary>
        /// These region and city helpers wrap the inherited picker with a fixed lookup name and
        /// return its item directly, so a null result reaches the caller unchanged.
        /// </summary>
        public static RegionLevel2 GetRandomRegionLevel2(PropertyDescription.InputPropertyDescriptor selectionProperty,
                                                         object selectionPropertySource, IObjectProvider provider)
        {
            return
                GetRandomLookupItem<RegionLevel2>("RegionLevel2Kind", selectionProperty, selectionPropertySource,
                                                  provider);
        }

        public static RegionLevel1 GetRandomRegionLevel1(PropertyDescription.InputPropertyDescriptor selectionProperty,
                                                         object selectionPropertySource, IObjectProvider provider)
        {
            return
                GetRandomLookupItem<RegionLevel1>("RegionLevel1Kind", selectionProperty, selectionPropertySource,
                                                  provider);
        }

        public static City GetRandomCity(PropertyDescription.InputPropertyDescriptor selectionProperty,
                                         object selectionPropertySource, IObjectProvider provider)
        {
            return GetRandomLookupItem<City>("CityKind", selectionProperty, selectionPropertySource, provider);
        }

        /// <summary>
        /// The farm helpers return Guid.Empty for an empty lookup, but this method returns null
        /// when the "LookupThirdWithCategory" lookup yields no item.
        /// </summary>
        public static Guid? GetRandomThirdId(PropertyDescription.InputPropertyDescriptor selectionProperty,
                                             object selectionPropertySource, IObjectProvider provider)
        {
            LookupThird randomItem = GetRandomLookupItem<LookupThird>("LookupThirdWithCategory", selectionProperty,
                                                                      selectionPropertySource, provider);
            if (randomItem != null)
            {
                return randomItem.Id;
            }

            return null;
        }
    }
}
