using Lanlavik.PV.Shared.CacheEntities;
using Lanlavik.PV.Shared.ErrorHandler;
using Microsoft.Extensions.Caching.Hybrid;

namespace Lanlavik.PV.Shared.Consent;

/// <summary>
/// Keeps the modes of each user in the <see cref="HybridCache"/>, one entry a user holding one mode
/// a partner; a later mode for the same partner replaces the earlier one.
/// </summary>
public sealed class PartnerUserConsentHelperFunctions(HybridCache cache) : IPartnerUserConsentHelperFunctions
{
    internal static string CacheKey(Guid userId) => $"user-partner-consommation-modes:{userId}";

    public async Task<Result> AddUserPartnerConsommationModeAsync(Guid userId, UserPartnerConsommationMode consommationMode, CancellationToken cancellationToken = default)
    {
        try
        {
            var key = CacheKey(userId);
            var modes = await cache.GetOrCreateAsync(key, _ => ValueTask.FromResult(new List<UserPartnerConsommationMode>()), cancellationToken: cancellationToken);

            var updated = modes.Where(m => m.PartnerId != consommationMode.PartnerId).Append(consommationMode).ToList();
            await cache.SetAsync(key, updated, cancellationToken: cancellationToken);
            return Result.Success();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return Error.Failure("UserPartnerConsommationMode.NotStored", $"The consumption mode of the user could not be stored: {ex.Message}");
        }
    }
}
