namespace Lanlavik.PV.Common.KeyVault
{
    /// <summary>
    /// Reads the secrets of the key vault.
    /// </summary>
    public interface IKeyVaultService
    {
        /// <summary>
        /// The value of the latest version of the secret.
        /// </summary>
        string GetSecret(string secretName);
    }
}
