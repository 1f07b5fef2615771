/*
 * Orchestrates loading, adding, updating and deleting activities through the injected
 * collaborators. Each write runs a fixed chain of steps: an existence check in the data access,
 * data completion (add and update only), a permission check, a validator rule, and then the
 * service adapter that makes the change. The first step that reports an error ends the call with
 * that error. Add collects the warnings from every step into its success result, while update and
 * delete return the adapter's result directly.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities;

internal sealed class ActivityService : IActivityService
{
    private readonly IActivityDataAccess _activityDataAccess;
    private readonly IActivityValidator _activityChecker;
    private readonly IActivityServiceAdapter _activityServiceAdapter;
    private readonly IActivityDataCompleter _activityDataCompleter;
    private readonly IActivityPermissionChecker _activityPermissionChecker;

    public ActivityService(IActivityDataAccess activityDataAccess, IActivityValidator activityChecker, IActivityServiceAdapter activityServiceAdapter, IActivityDataCompleter activityDataCompleter, IActivityPermissionChecker activityPermissionChecker)
    {
        _activityDataAccess = activityDataAccess;
        _activityChecker = activityChecker;
        _activityServiceAdapter = activityServiceAdapter;
        _activityDataCompleter = activityDataCompleter;
        _activityPermissionChecker = activityPermissionChecker;
    }

    public async Task<Result<ActivityResult>> LoadActivitiesAsync(List<Guid>? fieldIds, List<Guid> farmId, int? harvestYear, List<int>? operationKindIds, int status, DateTime? fromDate, PaginationManager<Activity> paginationManager)
    {
        // Permission is checked before any query runs, so a caller without select rights gets only
        // the permission errors and the data access is never queried.
        var checkPermissionResult = await _activityPermissionChecker.HasPermissionToSelectAsync();
        if (checkPermissionResult.IsError)
        {
            return checkPermissionResult.Errors!;
        }

        return _activityDataAccess.LoadActivities(fieldIds, farmId, harvestYear, operationKindIds, status, fromDate, paginationManager);
    }

    /// <inheritdoc />
    /// <remarks>
    /// This method is kept for backward compatibility during migration.
    /// It delegates to the new version with harvestYear parameter.
    /// </remarks>
    public async Task<Result<ActivityResult>> LoadActivitiesAsync(List<Guid>? fieldIds, List<Guid> farmId, List<int>? operationKindIds, int status, DateTime? fromDate, PaginationManager<Activity> paginationManager)
    {
        // Call the new version with harvestYear = null
        return await LoadActivitiesAsync(fieldIds, farmId, null, operationKindIds, status, fromDate, paginationManager);
    }

    public async Task<Result> AddActivityAsync(Activity activity)
    {
        // The duplicate check is skipped when GuidHelper.IsNullOrEmpty reports the incoming id as
        // null or empty, so such an activity continues without a lookup.
        if (!GuidHelper.IsNullOrEmpty(activity.Id) && _activityDataAccess.Exist(activity.Id))
        {
            return Error.Conflict("ACTIVITY_ALREADY_EXISTING", $"The specified resource {activity.Id} already exists.");
        }

        // Warnings from each step accumulate here; if a later step returns an error early, the
        // warnings collected so far are not part of that error result.
        var warnings = new List<Warning>();
        var completeActivityResult = await _activityDataCompleter.GetMissingDatasAsync(activity);
        if (completeActivityResult.IsError)
        {
            return completeActivityResult;
        }

        if (completeActivityResult.Warnings?.Count > 0)
        {
            warnings.AddRange(completeActivityResult.Warnings);
        }

        // From here on the completed activity replaces the caller's, so the permission check, the
        // validation, the adapter and the success value all see the filled-in data.
        activity = completeActivityResult.Value!;

        var checkToAddPermissionResult = await _activityPermissionChecker.HasPermissionToAddAsync(activity);
        if (checkToAddPermissionResult.IsError)
        {
            return checkToAddPermissionResult;
        }

        if (checkToAddPermissionResult.Warnings?.Count > 0)
        {
            warnings.AddRange(checkToAddPermissionResult.Warnings);
        }

        var validationResult = _activityChecker.CanBeAdded(activity);
        if (validationResult.IsError)
        {
            return validationResult;
        }

        if (validationResult.Warnings?.Count > 0)
        {
            warnings.AddRange(validationResult.Warnings);
        }

        var activityResult = _activityServiceAdapter.AddActivity(activity);
        if (activityResult.IsError)
        {
            return activityResult;
        }

        if (activityResult.Warnings?.Count > 0)
        {
            warnings.AddRange(activityResult.Warnings);
        }

        // The success result carries the completed activity and the warnings of the completer, the
        // permission checker, the validator and the adapter, in that order.
        return Result.Success(activity, warnings);
    }

    public async Task<Result> UpdateActivityAsync(Activity activity)
    {
        // Update requires the id to exist already, which is the reverse of the add check, and
        // reports a missing id as a conflict.
        if (!_activityDataAccess.Exist(activity.Id))
        {
            return Error.Conflict("ACTIVITY_NOT_EXISTING", $"The specified resource {activity.Id} does not exist.");
        }
        
        var completeActivityResult = await _activityDataCompleter.GetMissingDatasAsync(activity);
        if (completeActivityResult.IsError)
        {
            // Each failing step returns only its Errors, and warnings from the completer, the
            // permission checker and the validator are not carried into the final result.
            return completeActivityResult.Errors!;
        }
        
        activity = completeActivityResult.Value!;

        var checkToUpdatePermissionResult = await _activityPermissionChecker.HasPermissionToUpdateAsync(activity);
        if (checkToUpdatePermissionResult.IsError)
        {
            return checkToUpdatePermissionResult.Errors!;
        }
        
        var validationResult = _activityChecker.CanBeUpdated(activity);
        if (validationResult.IsError)
        {
            return validationResult.Errors!;
        }
        
        return _activityServiceAdapter.UpdateActivity(activity);
    }

    public async Task<Result> DeleteActivityAsync(Guid id)
    {
        // The stored activity is loaded rather than only checked for existence, because the
        // permission checker and the validator both receive this loaded instance, while the
        // adapter deletes by id.
        var activityToDelete = _activityDataAccess.GetById(id);
        if (activityToDelete is null)
        {
            return Error.Conflict("ACTIVITY_NOT_EXISTING", $"The specified resource {id} does not exist.");
        }

        var checkToDeletePermissionResult = await _activityPermissionChecker.HasPermissionToDeleteAsync(activityToDelete);
        if (checkToDeletePermissionResult.IsError)
        {
            return checkToDeletePermissionResult;
        }
        
        var validationResult = _activityChecker.CanBeDeleted(activityToDelete);
        if (validationResult.IsError)
        {
            return validationResult;
        }
        
        return _activityServiceAdapter.DeleteActivity(id);
    }

    public Result<List<Guid>> GetDeletedItemIds(DateTime? fromDateTime)
    {
        // Passes straight through to the data access with no permission check; a null fromDateTime
        // is forwarded unchanged.
        return _activityDataAccess.GetDeletedItemIds(fromDateTime);
    }
}
