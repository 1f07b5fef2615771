/*
 * Reads one operation from the operations resource of the referential client, either directly or
 * through its cache.
 */
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Operations of the referential (null when unknown).
/// </summary>
internal sealed class OperationAdapter(ReferentialApiClient client) : IOperationAdapter
{
    public async Task<Operation> GetOperationAsync(Guid operationId, CancellationToken cancellationToken = default)
        => (await client.GetAsync<Operation>("operations", operationId.ToString(), cancellationToken))!;

    /// <summary>
    /// Unlike the motivation cache read, this one passes the caller's userId on to the client.
    /// </summary>
    public async ValueTask<Operation> GetOperationCachedAsync(Guid operationId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<Operation>("operations", operationId.ToString(), userId, cacheExpiration, cancellationToken))!;
}
