using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Startup.CommandLineInputProviders;

namespace Lanlavik.PV.Common.Authentication
{
    /// <summary>
    /// Gère la licence pour la connexion silencieuse
    /// </summary>
    /// <remarks>
    /// cf SilentAuthentication
    /// </remarks>
    public class SilentLicenceInputProvider : CommandLineLicenceInputProvider
    {
        public static ObjectDescription<SilentLicenceInputProvider> Description = new ObjectDescription<SilentLicenceInputProvider>(ObjectScope.StartupManager);

        /// <summary>
        /// Accepte les licences silencieusement
        /// </summary>
        /// <param name="licenceName"></param>
        /// <returns></returns>
        public override bool AcceptTermsOfUse(string licenceName)
        {
            // Every licence is accepted without prompting, whatever its name.
            return true;
        }
    }
}
