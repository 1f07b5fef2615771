/*
 * Reads the kind ids of a third from the referential's "thirds" resource. The uncached call tells
 * apart an unknown third, reported as a THIRD_NOT_FOUND error, and a known third without kinds,
 * which succeeds with an empty list. The cached call folds both cases into an empty list.
 */
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Kinds of a third (<c>{"id": "...", "thirdKindIds": [1, 2]}</c> in the referential; none when unknown).
/// </summary>
internal sealed class ThirdAdapter(ReferentialApiClient client) : IThirdAdapter
{
    private sealed record Third(Guid Id, List<int>? ThirdKindIds);

    public async Task<Result<IReadOnlyList<int>>> GetThirdKindsAsync(Guid thirdId, CancellationToken cancellationToken = default)
    {
        var third = await client.GetAsync<Third>("thirds", thirdId.ToString(), cancellationToken);
        if (third is null)
        {
            return Error.NotFoundByIdWithGenericalMessage("Third", thirdId.ToString(), "THIRD_NOT_FOUND");
        }

        // A null kind list in the payload becomes an empty list rather than null.
        return Result.Success<IReadOnlyList<int>>(third.ThirdKindIds ?? []);
    }

    public async ValueTask<IReadOnlyList<int>> GetThirdKindsCachedAsync(Guid thirdId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<Third>("thirds", thirdId.ToString(), userId, cacheExpiration, cancellationToken))?.ThirdKindIds ?? [];
}
