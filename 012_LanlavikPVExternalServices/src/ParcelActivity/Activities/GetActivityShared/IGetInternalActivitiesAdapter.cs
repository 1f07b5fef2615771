/*
 * Contract for fetching one page of activities from an internal query, wrapped in a Result, with
 * an optional cancellation token.
 */
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

public interface IGetInternalActivitiesAdapter
{
     Task<Result<IPaginationOffset<GetActivityResponse>>> GetActivitiesAsync(
        GetInternalActivitiesQuery query, 
        CancellationToken cancellationToken = default);
}
