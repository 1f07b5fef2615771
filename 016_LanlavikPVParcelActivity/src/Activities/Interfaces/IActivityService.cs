/*
 * Declares async activity operations that return a Result, plus one synchronous read of deleted
 * ids.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.Interfaces;

/// <summary>
/// Activities (v1): list, create, update, delete, deleted ids.
/// </summary>
public interface IActivityService
{
    /// <summary>
    /// The two list overloads differ only in the harvest year: this one takes it and the next one
    /// has none.
    /// </summary>
    Task<Result<ActivityResult>> LoadActivitiesAsync(List<Guid>? fieldIds, List<Guid> farmId, int? harvestYear, List<int>? operationKindIds, int status, DateTime? fromDate, PaginationManager<Activity> paginationManager);

    Task<Result<ActivityResult>> LoadActivitiesAsync(List<Guid>? fieldIds, List<Guid> farmId, List<int>? operationKindIds, int status, DateTime? fromDate, PaginationManager<Activity> paginationManager);

    Task<Result> AddActivityAsync(Activity activity);

    Task<Result> UpdateActivityAsync(Activity activity);

    Task<Result> DeleteActivityAsync(Guid id);

    /// <summary>
    /// The only synchronous member, and it returns the ids inside a Result.
    /// </summary>
    Result<List<Guid>> GetDeletedItemIds(DateTime? fromDateTime);
}
