using Lanlavik.PV.Common.KeyVault;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The maintenance sign-in configuration of PV: the application signs in to Azure as the platform's client.
    /// </summary>
    public class PVUserMaintenanceConfiguration : IUserMaintenanceConfiguration
    {
        /// <summary>Id of the application's client in Azure, read from the key vault.</summary>
        public static string ApplicationAzureClientId => KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PLATFORM_CLIENT_ID);
    }
}
