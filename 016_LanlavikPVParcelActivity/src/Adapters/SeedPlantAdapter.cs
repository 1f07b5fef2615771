/*
 * Reads seed and plant records from the referential's "seeds-plants" resource through the shared
 * ReferentialApiClient, one client call per method, with the Guid ids turned into strings first.
 * The uncached batch lookup takes any sequence of ids. The cached variants take a set and forward
 * the user id to the client.
 */
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Seeds and plants of the referential.
/// </summary>
internal sealed class SeedPlantAdapter(ReferentialApiClient client) : ISeedPlantAdapter
{
    public async Task<IReadOnlyCollection<SeedPlant>> GetSeedsPlantsAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default)
        => await client.GetManyAsync<SeedPlant>("seeds-plants", ids.Select(id => id.ToString()), cancellationToken);

    /// <summary>
    /// The null-forgiving operator only silences the compiler, so a missing record still reaches
    /// the caller as null.
    /// </summary>
    public async ValueTask<SeedPlant> GetSeedPlantCachedAsync(Guid seedPlantId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<SeedPlant>("seeds-plants", seedPlantId.ToString(), userId, cacheExpiration, cancellationToken))!;

    public async Task<IReadOnlyCollection<SeedPlant>> GetSeedsPlantsCachedAsync(IReadOnlySet<Guid> seedPlantIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => await client.GetManyCachedAsync<SeedPlant>("seeds-plants", seedPlantIds.Select(id => id.ToString()), userId, cacheExpiration, cancellationToken);
}
