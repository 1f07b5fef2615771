/*
 * Holds the connection settings for the platform API: URL, subscription key, client credentials,
 * instance, tenant, scope and shared key. Initialize can set a process-wide default from
 * configuration. InitialisedPlatformParameters returns that default when there is one, and
 * otherwise builds a new instance from key vault secrets. Initialize must run before the first
 * call to InitialisedPlatformParameters for configuration values to take precedence.
 */
using Lanlavik.PV.Common.KeyVault;
using Microsoft.Extensions.Configuration;

namespace Lanlavik.PV.Common.Platform
{
    public class PlatformParameters
    {
        /// <summary>
        /// Static and shared by the whole process; it stays null unless Initialize found a
        /// subscription API URL.
        /// </summary>
        public static PlatformParameters DefaultPlatformParameters { get; set; }
        public string SubscriptionAPIUrl { get; set; }
        public string APIMSubscriptionKey { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Instance { get; set; }
        public string TenantId { get; set; }
        public string Scope { get; set; }
        public string PlatformSharedKey { get; set; }
        public static PlatformParameters InitialisedPlatformParameters()
        {
            // The key vault result is not stored in DefaultPlatformParameters, so each call made
            // while there is no default reads all eight secrets again.
            if (DefaultPlatformParameters == null)
            {
                return new PlatformParameters()
                {
                    SubscriptionAPIUrl = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PLATFORM_SUBSCRIPTION_API_URL),
                    APIMSubscriptionKey = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PLATFORM_APIM_SUBSCRIPTION_KEY),
                    ClientId = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PLATFORM_CLIENT_ID),
                    ClientSecret = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PLATFORM_CLIENT_SECRET),
                    Instance = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PLATFORM_INSTANCE),
                    TenantId = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PLATFORM_TENANT_ID),
                    Scope = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PLATFORM_SCOPE),
                    PlatformSharedKey = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PLATFORM_SHARED_KEY)
                };
            }
            return DefaultPlatformParameters;
        }
        public static void Initialize(IConfiguration configuration)
        {
            // The subscription API URL alone decides whether configuration is used; when it is
            // missing or empty the default is left unchanged and the key vault values apply.
            var subscriptionAPIUrl = configuration["PlatformParameters:SubscriptionAPIUrl"] ?? "";
            if (!string.IsNullOrEmpty(subscriptionAPIUrl))
            {
                // Keys other than the URL that are missing from configuration become empty strings
                // rather than null.
                DefaultPlatformParameters = new PlatformParameters()
                {
                    SubscriptionAPIUrl = subscriptionAPIUrl,
                    APIMSubscriptionKey = configuration["PlatformParameters:APIMSubscriptionKey"] ?? "",
                    ClientId = configuration["PlatformParameters:ClientId"] ?? "",
                    ClientSecret = configuration["PlatformParameters:ClientSecret"] ?? "",
                    Instance = configuration["PlatformParameters:Instance"] ?? "",
                    TenantId = configuration["PlatformParameters:TenantId"] ?? "",
                    Scope = configuration["PlatformParameters:Scope"] ?? "",
                    PlatformSharedKey = configuration["PlatformParameters:PlatformSharedKey"] ?? ""
                };
            }
        }
    }
}
