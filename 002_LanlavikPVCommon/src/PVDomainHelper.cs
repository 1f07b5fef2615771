/*
 * Maps a numeric domain id from LanlavikDomainList to a country code from ManagedCountryList and a
 * language code from ManagedLanguageList. GetContryLanguageFromLanlavikDomainId holds the only
 * mapping table. The other three methods call it and keep only the country, only the language, or
 * both joined as language, hyphen, country. An id that is not in the table gives null codes.
 */
using Lanlavik.PV.Common.Localization;

namespace Lanlavik.PV.Common
{
    public static class PVDomainHelper
    {
        #region Methods

        /// <summary>
		/// Returns the country and language codes associated to the Lanlavik domain id
        /// </summary>
        public static void GetContryLanguageFromLanlavikDomainId(int lanlavikDomainId, out string country, out string language)
        {
            // Both outputs start as null, so an id that matches none of the thirteen branches
            // leaves them null. C# also requires every out parameter to be assigned on every path.
            country = null;
            language = null;

            if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainFrFr)
            {
                country = ManagedCountryList.Fr;
                language = ManagedLanguageList.Fr;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainEnGb)
            {
                country = ManagedCountryList.Gb;
                language = ManagedLanguageList.En;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainNlBe)
            {
                // Belgium, Switzerland and Canada each appear under two domain ids with different
                // languages, so a country code alone does not identify a domain.
                country = ManagedCountryList.Be;
                language = ManagedLanguageList.Nl;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainFrBe)
            {
                country = ManagedCountryList.Be;
                language = ManagedLanguageList.Fr;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainFrCh)
            {
                country = ManagedCountryList.Ch;
                language = ManagedLanguageList.Fr;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainFrCa)
            {
                country = ManagedCountryList.Ca;
                language = ManagedLanguageList.Fr;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainNlNl)
            {
                country = ManagedCountryList.Nl;
                language = ManagedLanguageList.Nl;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainItIt)
            {
                country = ManagedCountryList.It;
                language = ManagedLanguageList.It;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainEsEs)
            {
                country = ManagedCountryList.Es;
                language = ManagedLanguageList.Es;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainPtPt)
            {
                country = ManagedCountryList.Pt;
                language = ManagedLanguageList.Pt;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainEnCa)
            {
                country = ManagedCountryList.Ca;
                language = ManagedLanguageList.En;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainRoRo)
            {
                country = ManagedCountryList.Ro;
                language = ManagedLanguageList.Ro;
            }
            else if (lanlavikDomainId == LanlavikDomainList.LanlavikDomainDeCh)
            {
                country = ManagedCountryList.Ch;
                language = ManagedLanguageList.De;
            }
        }

        /// <summary>
		/// Returns the language associated to the Lanlavik domain id
        /// </summary>
        public static void GetLanguageFromLanlavikDomainId(int lanlavikDomainId, out string language)
        {
            string country;
            // Reuses the full mapping and throws away the country, so an unknown id gives a null
            // language.
            GetContryLanguageFromLanlavikDomainId(lanlavikDomainId, out country, out language);
        }

        /// <summary>
        /// Returns the country associated to the Lanlavik domain id
        /// </summary>
        public static void GetCountryFromLanlavikDomainId(int lanlavikDomainId, out string country)
        {
            string language;
            // Reuses the full mapping and throws away the language, so an unknown id gives a null
            // country.
            GetContryLanguageFromLanlavikDomainId(lanlavikDomainId, out country, out language);
        }

        /// <summary>
        /// Returns the country/language string associated to the PV Lanlavik domain id
        /// </summary>
        public static string GetLanguageCountryFromLanlavikDomainId(int lanlavikDomainId)
        {
            string country;
            string language;

            GetContryLanguageFromLanlavikDomainId(lanlavikDomainId, out country, out language);
            // Concatenation treats null as empty text, so an unknown id returns just "-" rather
            // than null. For the French-Belgium id the result is ManagedLanguageList.Fr, then a
            // hyphen, then ManagedCountryList.Be, with the language first.
            return language + "-" + country;
        }
        #endregion
    }
}
