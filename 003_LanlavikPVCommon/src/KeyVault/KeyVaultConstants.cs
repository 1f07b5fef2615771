namespace Lanlavik.PV.Common.KeyVault
{
    /// <summary>
    /// The names of the secrets read from the vault (a vault's secret names take letters, digits and dashes).
    /// </summary>
    public static class KeyVaultConstants
    {
        /// <summary>The access key (crypted, as stored) of the user the assistance actions are opened with.</summary>
        public const string ASSISTANCE_ACTION_USER_ACCESS_KEY = "ASSISTANCE-ACTION-USER-ACCESS-KEY";
        public const string DOCUMENT_ISSUER_URL = "DOCUMENT-ISSUER-URL";
        public const string DOCUMENT_SYMETRIC_KEY = "DOCUMENT-SYMETRIC-KEY";
        public const string MAINTENANCE_TEAM_IDS = "MAINTENANCE-TEAM-IDS";
        public const string MILEOS_LOGIN_NAME = "MILEOS-LOGIN-NAME";
        public const string MILEOS_PREPROD_URL = "MILEOS-PREPROD-URL";
        public const string MILEOS_PROD_URL = "MILEOS-PROD-URL";
        public const string MILEOS_SECRET_NAME = "MILEOS-SECRET-NAME";
        public const string PLATFORM_APIM_SUBSCRIPTION_KEY = "PLATFORM-APIM-SUBSCRIPTION-KEY";
        public const string PLATFORM_CLIENT_ID = "PLATFORM-CLIENT-ID";
        public const string PLATFORM_CLIENT_SECRET = "PLATFORM-CLIENT-SECRET";
        public const string PLATFORM_INSTANCE = "PLATFORM-INSTANCE";
        public const string PLATFORM_SCOPE = "PLATFORM-SCOPE";
        public const string PLATFORM_SHARED_KEY = "PLATFORM-SHARED-KEY";
        public const string PLATFORM_SUBSCRIPTION_API_URL = "PLATFORM-SUBSCRIPTION-API-URL";
        public const string PLATFORM_TENANT_ID = "PLATFORM-TENANT-ID";
        /// <summary>The access keys (clear) of the referential users a new domain is given: its sync user and its settings user.</summary>
        public const string REFERENTIAL_SYNC_USER_ACCESS_KEY = "REFERENTIAL-SYNC-USER-ACCESS-KEY";
        public const string REFERENTIAL_USER_ACCESS_KEY = "REFERENTIAL-USER-ACCESS-KEY";
        public const string PROPHYL_API_ENDPOINT_GETTOKEN = "PROPHYL-API-ENDPOINT-GETTOKEN";
        public const string PROPHYL_API_ENDPOINT_SENDDATA = "PROPHYL-API-ENDPOINT-SENDDATA";
        public const string PROPHYL_API_LOGIN = "PROPHYL-API-LOGIN";
        public const string PROPHYL_API_PASSWORD = "PROPHYL-API-PASSWORD";
        public const string PROPHYL_API_URL = "PROPHYL-API-URL";
        public const string SENCROP_API_KEY = "SENCROP-API-KEY";
    }
}
