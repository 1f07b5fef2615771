/*
 * Reads units from the referential's "units" resource through ReferentialApiClient. The uncached
 * lookups forward the client's result behind the null-forgiving operator. The cached ones keep the
 * nullable type and pass null instead of a user id.
 */
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Units of the referential (null when unknown).
/// </summary>
internal sealed class UnitAdapter(ReferentialApiClient client) : IUnitAdapter
{
    public async Task<Unit> GetUnitAsync(Guid unitId, CancellationToken cancellationToken = default)
        => (await client.GetAsync<Unit>("units", unitId.ToString(), cancellationToken))!;

    public async Task<IReadOnlyCollection<Unit>> GetUnitsAsync(IReadOnlySet<Guid> unitIds, CancellationToken cancellationToken = default)
        => await client.GetManyAsync<Unit>("units", unitIds.Select(id => id.ToString()), cancellationToken);

    /// <summary>
    /// There is no async state machine here: the client's ValueTask is returned directly, so like
    /// any ValueTask it must be awaited only once.
    /// </summary>
    public ValueTask<Unit?> GetUnitCachedAsync(Guid unitId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => client.GetCachedAsync<Unit>("units", unitId.ToString(), null, cacheExpiration, cancellationToken);

    public async Task<IReadOnlyCollection<Unit?>> GetUnitsCachedAsync(IReadOnlySet<Guid> unitIds, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => await client.GetManyCachedAsync<Unit?>("units", unitIds.Select(id => id.ToString()), null, cacheExpiration, cancellationToken);
}
