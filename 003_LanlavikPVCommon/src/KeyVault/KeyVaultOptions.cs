namespace Lanlavik.PV.Common.KeyVault
{
    /// <summary>
    /// The settings section "KeyVault": the vault's address and the application's credentials.
    /// </summary>
    public class KeyVaultOptions
    {
        public string TenantId { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string VaultUrl { get; set; }
    }
}
