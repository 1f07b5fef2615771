/*
 * Holds one process-wide Key Vault secret service, which Initialize creates from the KeyVault
 * configuration section using a client-secret credential. Instance throws until an Initialize call
 * has succeeded.
 */
using Azure.Identity;
using Lanlavik.Diagnostics;
using Microsoft.Extensions.Configuration;
using System;

namespace Lanlavik.PV.Common.KeyVault
{
    public static class KeyVaultProvider
    {
        private static IKeyVaultService _instance;

        private static bool IsValid(KeyVaultOptions options)
        {
            return !IsPlaceholder(options.TenantId) &&
                   !IsPlaceholder(options.ClientId) &&
                   !IsPlaceholder(options.ClientSecret) &&
                   !IsPlaceholder(options.VaultUrl);
        }

        /// <summary>
        /// Empty or whitespace values, and unreplaced template values such as "{{ClientId}}", count
        /// as placeholders; any placeholder makes Initialize skip.
        /// </summary>
        private static bool IsPlaceholder(string value)
        {
            return string.IsNullOrWhiteSpace(value) || value.StartsWith("{{");
        }

        public static void Initialize(IConfiguration configuration)
        {
            var options = configuration.GetSection("KeyVault").Get<KeyVaultOptions>();
            if (options == null)
            {
                Trace.WriteLine("KeyVaultProvider: Configuration section 'KeyVault' is missing.");
                return;
            }

            // Skipping leaves _instance unchanged: after a skipped first call it is still null and
            // Instance keeps throwing, while a later valid call replaces it.
            if (!IsValid(options))
            {
                Trace.WriteLine("KeyVaultProvider: Initialization skipped due to placeholder or invalid values.");
                return;
            }

            var credential = new ClientSecretCredential(options.TenantId, options.ClientId, options.ClientSecret);
            _instance = new KeyVaultService(options.VaultUrl, credential);
            Trace.WriteLine($"KeyVaultProvider: Initialization completed with Vault URL '{options.VaultUrl}'.");
        }

        /// <summary>
        /// Throws InvalidOperationException instead of returning null, so callers fail at first use
        /// when the configuration was missing or invalid.
        /// </summary>
        public static IKeyVaultService Instance =>
            _instance ?? throw new InvalidOperationException("KeyVaultService not initialized.");
    }
}
