/*
 * Reads one motivation from the motivations resource of the referential client, either directly or
 * through its cache.
 */
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Motivations of the referential (null when unknown).
/// </summary>
internal sealed class MotivationAdapter(ReferentialApiClient client) : IMotivationAdapter
{
    public async Task<Motivation> GetMotivationAsync(Guid motivationId, CancellationToken cancellationToken = default)
        => (await client.GetAsync<Motivation>("motivations", motivationId.ToString(), cancellationToken))!;

    /// <summary>
    /// Passes null in the user slot, where the other adapters' cached reads pass a userId.
    /// </summary>
    public async ValueTask<Motivation> GetMotivationCachedAsync(Guid motivationId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<Motivation>("motivations", motivationId.ToString(), null, cacheExpiration, cancellationToken))!;
}
