/*
 * Reads treatment kinds from the referential's "treatment-kinds" resource through
 * ReferentialApiClient. It offers a single and a batch lookup, each in an uncached form and in a
 * cached form that forwards the user id. Guid ids are converted to strings before the call, and
 * batch inputs are sets, so no id is passed twice.
 */
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Treatment kinds of the referential.
/// </summary>
internal sealed class TreatmentKindAdapter(ReferentialApiClient client) : ITreatmentKindAdapter
{
    /// <summary>
    /// The null-forgiving operator only quiets the compiler; when the client returns nothing, null
    /// reaches the caller.
    /// </summary>
    public async Task<TreatmentKind> GetTreatmentKindAsync(Guid treatmentKindId, CancellationToken cancellationToken = default)
        => (await client.GetAsync<TreatmentKind>("treatment-kinds", treatmentKindId.ToString(), cancellationToken))!;

    public async Task<IReadOnlyCollection<TreatmentKind>> GetTreatmentKindsAsync(IReadOnlySet<Guid> treatmentKindIds, CancellationToken cancellationToken = default)
        => await client.GetManyAsync<TreatmentKind>("treatment-kinds", treatmentKindIds.Select(id => id.ToString()), cancellationToken);

    public async ValueTask<TreatmentKind> GetTreatmentKindCachedAsync(Guid treatmentKindId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<TreatmentKind>("treatment-kinds", treatmentKindId.ToString(), userId, cacheExpiration, cancellationToken))!;

    public async Task<IReadOnlyCollection<TreatmentKind>> GetTreatmentKindsCachedAsync(IReadOnlySet<Guid> treatmentKindIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => await client.GetManyCachedAsync<TreatmentKind>("treatment-kinds", treatmentKindIds.Select(id => id.ToString()), userId, cacheExpiration, cancellationToken);
}
