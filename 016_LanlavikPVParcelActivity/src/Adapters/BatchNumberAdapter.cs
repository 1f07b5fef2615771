using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Batch numbers of the supplies, from the referential.
/// </summary>
internal sealed class BatchNumberAdapter(ReferentialApiClient client) : IBatchNumberAdapter
{
    /// <summary>
    /// The batch numbers given, each with the id the referential knows it by (looked up by supply and code:
    /// <c>GET batch-numbers/{supplyId}:{code}</c>); those it does not know are left out.
    /// </summary>
    public async Task<IReadOnlyList<BatchNumber>> GetBatchNumberIdsAsync(IEnumerable<BatchNumber> batchNumbers, CancellationToken cancellationToken = default)
        => await client.GetManyAsync<BatchNumber>("batch-numbers", batchNumbers.Select(b => $"{b.SupplyId}:{b.Code}"), cancellationToken);

    public async Task<BatchNumber> GetBatchNumberAsync(Guid batchNumberId, CancellationToken cancellationToken = default)
        => (await client.GetAsync<BatchNumber>("batch-numbers", batchNumberId.ToString(), cancellationToken))!;

    public async ValueTask<BatchNumber> GetBatchNumberCachedAsync(Guid batchNumberId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<BatchNumber>("batch-numbers", batchNumberId.ToString(), userId, cacheExpiration, cancellationToken))!;

    public async Task<IReadOnlyCollection<BatchNumber>> GetBatchNumbersCachedAsync(IReadOnlySet<Guid> batchNumberIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => await client.GetManyCachedAsync<BatchNumber>("batch-numbers", batchNumberIds.Select(id => id.ToString()), userId, cacheExpiration, cancellationToken);
}
