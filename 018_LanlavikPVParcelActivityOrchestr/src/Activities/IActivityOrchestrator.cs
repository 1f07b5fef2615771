/*
 * Contract for deleting, creating, updating and querying activities, and for listing deleted
 * activity ids from an optional time bound. The first five members wrap their result in
 * ApiBusinessResult. GetActivityV2Async and PostActivitiesFilterAsync return Result and take an
 * optional cancellation token.
 */
using Lanlavik.PV.ParcelActivity.Orchestrator.Activities.Requests;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Activities;

public interface IActivityOrchestrator
{
    Task<ApiBusinessResult<Guid>> DeleteActivity(Guid activityId);
    Task<ApiBusinessResult<ActivityGetDTO>> PostActivity(ActivityPostDTO activityDto);
    /// <summary>
    /// Put takes no separate id and reuses the creation DTO.
    /// </summary>
    Task<ApiBusinessResult<ActivityGetDTO>> PutActivity(ActivityPostDTO activityDto);
    Task<ApiBusinessResult<List<ActivityGetDTO>>> GetActivities(
        int harvestYear,
        string? fieldIds,
        string? farmNationalCodes,
        string? operationKindIds,
        int status,
        string? fromDateTime,
        int page,
        int limit,
        string? sort);

    /// <summary>
    /// fromDateTime defaults to null, so callers may leave out the time bound.
    /// </summary>
    Task<ApiBusinessResult<List<Guid>>> GetDeletedItemsActivitiesAsync(string? fromDateTime = null);

    Task<Result<ActivityGetDTOV2>> GetActivityV2Async(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Paging comes back as an IPaginationOffset, not as page and limit arguments.
    /// </summary>
    Task<Result<IPaginationOffset<ActivityGetDTOV2>>> PostActivitiesFilterAsync(GetActivitiesRequest request, CancellationToken cancellationToken = default);
}
