/*
 * Licence provider for silent startup. It checks the licence through the base LicenceProvider but
 * swaps in a SilentLicenceInputProvider, whose AcceptTermsOfUse always returns true, so the terms
 * are accepted without asking.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Licence;
using Lanlavik.Progiciel.Startup;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Common.Authentication
{
    /// <summary>
    /// Permet de monter la licence silencieusement (sans fenetre d'acceptation)
    /// </summary>
    /// <remarks>
    /// cf SilentAuthentication
    /// </remarks>
    public class SilentLicenceProvider : LicenceProvider
    {
        public static ObjectDescription<SilentLicenceProvider> Description = new ObjectDescription<SilentLicenceProvider>(ObjectScope.StartupManager);

        /// <summary>
        /// Declared with new, not override, so it runs only when called through a
        /// SilentLicenceProvider reference. The inputProvider argument is ignored, and the base
        /// overload also receives PVContextManager.AuthenticatedUser.
        /// </summary>
        public new InstalledLicence CheckLicence(string clientId, int domainId, string applicationName, ILicenceInputProvider inputProvider, IApplicationInfoProvider applicationInfoProvider, out BusinessResult br)
        {
            return base.CheckLicence(clientId, domainId, applicationName, new SilentLicenceInputProvider(), applicationInfoProvider, PVContextManager.AuthenticatedUser, out br);
        }
    }
}
