/*
 * Contract returning deleted activity ids as a read-only set wrapped in a Result.
 */
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds.Abstractions;

public interface IGetInternalDeletedActivityIdsAdapter
{
    /// <summary>
    /// Both parameters are optional: fromDateTime defaults to null and the token to none.
    /// </summary>
    Task<Result<IReadOnlySet<Guid>>> GetDeletedActivityIdsAsync(
        DateTime? fromDateTime = null,
        CancellationToken cancellationToken = default);
}
