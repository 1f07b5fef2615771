/*
 * Wraps an Azure SecretClient for one vault URL and returns secret values as plain strings.
 */
using Azure.Core;
using Azure.Security.KeyVault.Secrets;
using System;

namespace Lanlavik.PV.Common.KeyVault
{
    public class KeyVaultService : IKeyVaultService
    {
        private readonly SecretClient _secretClient;

        public KeyVaultService(string keyVaultUrl, TokenCredential credential)
        {
            _secretClient = new SecretClient(new Uri(keyVaultUrl), credential);
        }

        public string GetSecret(string secretName)
        {
            // A synchronous call; the first Value is the KeyVaultSecret and the second is its
            // string value.
            return _secretClient.GetSecret(secretName).Value.Value;
        }
    }
}
