/*
 * Reads other supplies from the other-supplies resource of the referential client. The uncached
 * read by many ids is shaped into a single page inside a successful Result, while the cached reads
 * return the client's values directly.
 */
using Lanlavik.PV.ParcelActivity.Adapters.Entities;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Other supplies of the referential.
/// </summary>
internal sealed class OtherSupplyAdapter(ReferentialApiClient client) : IOtherSupplyAdapter
{
    public async Task<Result<IPaginationOffset<OtherSupply>>> GetOtherSuppliesAsync(IEnumerable<Guid> otherSupplyIds, CancellationToken cancellationToken = default)
    {
        var otherSupplies = await client.GetManyAsync<OtherSupply>("other-supplies", otherSupplyIds.Select(id => id.ToString()), cancellationToken);
        // Every item goes on one page, so with 3 supplies the total is 3, the limit is 3 and the
        // page is 1.
        IPaginationOffset<OtherSupply> page = PaginationOffset<OtherSupply>.Create(otherSupplies.ToList(), otherSupplies.Count, otherSupplies.Count, 1);
        // This method never builds an error Result itself.
        return Result.Success(page);
    }

    public async ValueTask<OtherSupply> GetOtherSupplyCachedAsync(Guid otherSupplyId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<OtherSupply>("other-supplies", otherSupplyId.ToString(), userId, cacheExpiration, cancellationToken))!;

    public async Task<IReadOnlyCollection<OtherSupply>> GetOtherSuppliesCachedAsync(IEnumerable<Guid> otherSupplyIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => await client.GetManyCachedAsync<OtherSupply>("other-supplies", otherSupplyIds.Select(id => id.ToString()), userId, cacheExpiration, cancellationToken);
}
