/*
 * Fetches targets from the referential's "targets" resource through ReferentialApiClient. There
 * are three lookups: a single uncached one, a single cached one and a cached batch. Both cached
 * ones forward the user id.
 */
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Targets (pests, diseases) of the referential.
/// </summary>
internal sealed class TargetAdapter(ReferentialApiClient client) : ITargetAdapter
{
    /// <summary>
    /// Despite the plural name this returns one target, and the null-forgiving operator does not
    /// stop a null result from reaching the caller.
    /// </summary>
    public async Task<Target> GetTargetsAsync(Guid targetId, CancellationToken cancellationToken = default)
        => (await client.GetAsync<Target>("targets", targetId.ToString(), cancellationToken))!;

    public async ValueTask<Target> GetTargetCachedAsync(Guid targetId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<Target>("targets", targetId.ToString(), userId, cacheExpiration, cancellationToken))!;

    public async Task<IReadOnlyCollection<Target>> GetTargetsCachedAsync(IReadOnlySet<Guid> targetIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => await client.GetManyCachedAsync<Target>("targets", targetIds.Select(id => id.ToString()), userId, cacheExpiration, cancellationToken);
}
