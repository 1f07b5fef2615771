using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Localization;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The Lanlavik domain (the mother agency of the group) and the standard database a new domain is copied from.
    /// </summary>
    public static class PVDomainHelperService
    {
        /// <summary>Lanlavik domains that have a standard database, in the order of LanlavikDomainList.</summary>
        private static readonly int[] LanlavikDomainIds =
        {
            LanlavikDomainList.LanlavikDomainFrFr, LanlavikDomainList.LanlavikDomainEnGb, LanlavikDomainList.LanlavikDomainNlBe,
            LanlavikDomainList.LanlavikDomainFrBe, LanlavikDomainList.LanlavikDomainFrCh, LanlavikDomainList.LanlavikDomainFrCa,
            LanlavikDomainList.LanlavikDomainNlNl, LanlavikDomainList.LanlavikDomainItIt, LanlavikDomainList.LanlavikDomainEsEs,
            LanlavikDomainList.LanlavikDomainPtPt, LanlavikDomainList.LanlavikDomainEnCa, LanlavikDomainList.LanlavikDomainRoRo,
            LanlavikDomainList.LanlavikDomainDeCh
        };

        /// <summary>
        /// The id of the Lanlavik domain of the current database (PV.Domain.IsLanlavikDomain), as text.
        /// </summary>
        public static string GetLanlavikDomainIdFromDatabase()
        {
            BusinessResult businessResult;
            return PVContextService.GetLanlavikDomain(out businessResult).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Name of the standard database of the Lanlavik domain of the country and language (codes as ManagedCountryList and
        /// ManagedLanguageList give them), named as the Geo database beside it: "PV-{VersionBaseMax}_{LanlavikDomainId}_Standard".
        /// A pair no Lanlavik domain serves gets the French one.
        /// </summary>
        public static string GetAvailableStandardDatabaseName(string country, string language)
        {
            int lanlavikDomainId = LanlavikDomainIds.FirstOrDefault(id =>
            {
                PVDomainHelper.GetContryLanguageFromLanlavikDomainId(id, out string domainCountry, out string domainLanguage);
                return domainCountry == country && domainLanguage == language;
            });
            if (lanlavikDomainId == 0)
            {
                lanlavikDomainId = LanlavikDomainList.LanlavikDomainFrFr;
            }

            return string.Format(CultureInfo.InvariantCulture, "PV-{0}_{1}_Standard", ConfigurationDeployment.ApplicationInformations.VersionBaseMax, lanlavikDomainId);
        }
    }
}
