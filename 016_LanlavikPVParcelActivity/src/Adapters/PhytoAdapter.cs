/*
 * Reads plant protection products from the phytos resource of the referential client: by many ids,
 * by one id from the cache, or by many ids from the cache.
 */
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Plant protection products of the referential.
/// </summary>
internal sealed class PhytoAdapter(ReferentialApiClient client) : IPhytoAdapter
{
    public async Task<IReadOnlyCollection<Phyto>> GetPhytosAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default)
        => await client.GetManyAsync<Phyto>("phytos", ids.Select(id => id.ToString()), cancellationToken);

    public async ValueTask<Phyto> GetPhytoCachedAsync(Guid phytoId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<Phyto>("phytos", phytoId.ToString(), userId, cacheExpiration, cancellationToken))!;

    /// <summary>
    /// Takes a set rather than any sequence, so the ids are already distinct when they are sent to
    /// the client.
    /// </summary>
    public async Task<IReadOnlyCollection<Phyto>> GetPhytosCachedAsync(IReadOnlySet<Guid> phytoIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => await client.GetManyCachedAsync<Phyto>("phytos", phytoIds.Select(id => id.ToString()), userId, cacheExpiration, cancellationToken);
}
