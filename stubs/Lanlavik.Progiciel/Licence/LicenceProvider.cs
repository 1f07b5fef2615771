// Stand-in for the maker's framework class Lanlavik.Progiciel.Licence.LicenceProvider: checks the licence of a client.
// The licences installed are the ones the licence service gave (InstalledLicences, filled by the host); a client with
// none, or whose terms of use are not accepted, gets an error and no licence.
using System;
using System.Collections.Concurrent;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Startup;

namespace Lanlavik.Progiciel.Licence
{
    public class LicenceProvider
    {
        /// <summary>The licences installed, by client id.</summary>
        public static ConcurrentDictionary<string, InstalledLicence> InstalledLicences { get; } =
            new ConcurrentDictionary<string, InstalledLicence>(StringComparer.OrdinalIgnoreCase);

        public InstalledLicence CheckLicence(string clientId, int domainId, string applicationName, ILicenceInputProvider inputProvider,
                                             IApplicationInfoProvider applicationInfoProvider, User user, out BusinessResult br)
        {
            br = new BusinessResult();
            if (clientId == null || !InstalledLicences.TryGetValue(clientId, out InstalledLicence licence))
            {
                br.AddError(FrameworkBusinessErrorKinds.DomainRef.LicenceNotFound, "Startup.Licence.NotFound");
                return null;
            }

            if (inputProvider == null || !inputProvider.AcceptTermsOfUse(applicationName))
            {
                br.AddError(FrameworkBusinessErrorKinds.DomainRef.TermsOfUseRefused, "Startup.Licence.TermsOfUseRefused");
                return null;
            }

            return licence;
        }
    }
}
