// Stand-in for the maker's framework class Lanlavik.Progiciel.Startup.InProcessAuthenticationProvider: signs a caller in
// inside the server's process (the synchronisations' sign-in): the domains a client may open, as DomainsProvider reads
// them from the settings file, and the user checked by the user directory in use.
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.Progiciel.Startup
{
    public class InProcessAuthenticationProvider
    {
        private readonly InProcessAuthenticationContextInfo _contextInfo;

        public InProcessAuthenticationProvider(InProcessAuthenticationContextInfo contextInfo)
        {
            _contextInfo = contextInfo;
        }

        /// <summary>The domains a client may open.</summary>
        public static IEnumerable<DomainContextInformation> GetDomainsList(string clientId, ApplicationInformations application, out BusinessResult businessResult)
        {
            return new DomainsProvider().GetApplicationDomainsList(clientId, Describe(application), out businessResult);
        }

        /// <summary>The start's general configuration: every domain of the settings, whatever the client.</summary>
        public static StartupGeneralConfiguration GetStartupGeneralConfiguration(ApplicationInformations application, out BusinessResult businessResult)
        {
            return new StartupGeneralConfiguration
            {
                ApplicationDomainsList = new List<DomainContextInformation>(new DomainsProvider().GetApplicationDomainsList(null, Describe(application), out businessResult))
            };
        }

        /// <summary>The user of the context's domain the authentication information names, checked by the user directory; null when refused.</summary>
        public User Authenticate(AuthenticationInfo authenticationInfo, out bool isPasswordValid, out BusinessResult businessResult)
        {
            if (authenticationInfo != null && authenticationInfo.DomainId == 0)
            {
                authenticationInfo.DomainId = _contextInfo.DomainId;
            }
            User user = UserDirectoryManager.DirectoryService.AuthenticateUser(authenticationInfo, out businessResult);
            isPasswordValid = user != null && !businessResult.HasViolations();
            return isPasswordValid ? user : null;
        }

        private static ApplicationDescription Describe(ApplicationInformations application)
        {
            return application == null ? null : new ApplicationDescription
            {
                Name = application.ApplicationName,
                Version = application.Version,
                VersionBaseMin = application.VersionBaseMin,
                VersionBaseMax = application.VersionBaseMax
            };
        }
    }
}
