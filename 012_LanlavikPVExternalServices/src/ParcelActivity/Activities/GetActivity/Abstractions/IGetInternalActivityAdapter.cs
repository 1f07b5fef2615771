/*
 * Contract for fetching one activity by its id, returned as a Result, with an optional
 * cancellation token.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity.Abstractions;

public interface IGetInternalActivityAdapter
{
    Task<Result<GetActivityResponse>> GetActivityByIdAsync(
        Guid activityId,
        CancellationToken cancellationToken = default);
}
