using Lanlavik.PV.Common.KeyVault;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Sencrop;

/// <summary>
/// Service class to get an API Key
/// </summary>
public record SencropService: ISencropService
{
    /// <inheritdoc/>
    public Result<SencropResult> GetApiKey()
    {
        // The key is read from the vault on every call; this service keeps no copy.
        var result = new SencropResult
        {
            Result = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.SENCROP_API_KEY)
        };

        return result;
    }
}
