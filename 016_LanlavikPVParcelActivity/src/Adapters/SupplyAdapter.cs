/*
 * Looks up the category of one supply in the referential's "supplies" resource. Only the category
 * field is read, into a private record, and the answer is Undefined whenever the client returns no
 * record.
 */
using Lanlavik.PV.ParcelActivity.Activities.Enums;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Category of a supply (<c>{"id": "...", "supplyCategoryId": 1}</c> in the referential; Undefined when unknown).
/// </summary>
internal sealed class SupplyAdapter(ReferentialApiClient client) : ISupplyAdapter
{
    private sealed record Supply(Guid Id, SupplyCategories SupplyCategoryId);

    public async Task<SupplyCategories> GetSupplyCategoryIdAsync(Guid supplyId, CancellationToken cancellationToken = default)
        => (await client.GetAsync<Supply>("supplies", supplyId.ToString(), cancellationToken))?.SupplyCategoryId ?? SupplyCategories.Undefined;

    /// <summary>
    /// This cached lookup passes null where most other cached lookups pass a user id.
    /// </summary>
    public async ValueTask<SupplyCategories> GetSupplyCategoryIdCachedAsync(Guid supplyId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<Supply>("supplies", supplyId.ToString(), null, cacheExpiration, cancellationToken))?.SupplyCategoryId ?? SupplyCategories.Undefined;
}
