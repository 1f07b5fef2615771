/*
 * Reads fertilizers through the referential API client, either by many ids or from the client's
 * cache. Every call uses the fertilizers resource and sends the ids as strings.
 */
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Fertilizers of the referential.
/// </summary>
internal sealed class FertilizerAdapter(ReferentialApiClient client) : IFertilizerAdapter
{
    public async Task<IReadOnlyCollection<Fertilizer>> GetFertilizersAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default)
        => await client.GetManyAsync<Fertilizer>("fertilizers", ids.Select(id => id.ToString()), cancellationToken);

    /// <summary>
    /// The null-forgiving ! only silences the nullable warning, so if the client returns null, null
    /// reaches the caller.
    /// </summary>
    public async ValueTask<Fertilizer> GetFertilizerCachedAsync(Guid fertilizerId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<Fertilizer>("fertilizers", fertilizerId.ToString(), userId, cacheExpiration, cancellationToken))!;

    /// <summary>
    /// The userId and the optional expiration are passed through to the client's cached read.
    /// </summary>
    public async Task<IEnumerable<Fertilizer>> GetFertilizersCachedAsync(IEnumerable<Guid> fertilizerIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => await client.GetManyCachedAsync<Fertilizer>("fertilizers", fertilizerIds.Select(id => id.ToString()), userId, cacheExpiration, cancellationToken);
}
