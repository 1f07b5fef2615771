/*
 * Feeds KeyVaultProvider.Initialize an in-memory configuration in which only the client secret is
 * unusable. It checks that Instance then refuses to give a vault.
 */
using Lanlavik.PV.Common.KeyVault;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The vault is configured from the "KeyVault" settings; no test calls the vault itself.
public class KeyVaultProviderTests
{
    /// <summary>
    /// The two cases are the literal "{{ClientSecret}}" placeholder text and a value that is only a
    /// space.
    /// </summary>
    [Theory]
    [InlineData("{{ClientSecret}}")]
    [InlineData(" ")]
    public void APlaceholderOrBlankValueLeavesTheVaultUnconfigured(string clientSecret)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["KeyVault:TenantId"] = "00000000-0000-0000-0000-000000000001",
            ["KeyVault:ClientId"] = "00000000-0000-0000-0000-000000000002",
            ["KeyVault:ClientSecret"] = clientSecret,
            ["KeyVault:VaultUrl"] = "https://127.0.0.1:5199/",
        }).Build();

        KeyVaultProvider.Initialize(configuration);

        // Reading Instance must throw InvalidOperationException with exactly this message.
        var error = Assert.Throws<InvalidOperationException>(() => KeyVaultProvider.Instance);
        Assert.Equal("KeyVaultService not initialized.", error.Message);
    }
}
