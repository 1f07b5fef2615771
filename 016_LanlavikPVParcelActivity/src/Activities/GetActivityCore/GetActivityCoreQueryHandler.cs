/*
 * Serves a read of one activity's core data. It validates the query, checks the caller's select
 * permission, loads the activity at the core loading level, confirms that the user holds a farm in
 * the activity's farm group, and then maps the activity to an ActivityCore. Each failed step
 * returns its own error result and ends the method, so the later calls run only after every
 * earlier step has passed.
 */
using FluentValidation;

using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityCore;

internal sealed class GetActivityCoreQueryHandler : IQueryHandler<GetActivityCoreQuery, ActivityCore>
{
    private readonly IValidator<GetActivityCoreQuery> _validator;
    private readonly IActivityPermissionChecker _activityPermissionChecker;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IActivityRepository _activityRepository;
    private readonly IActivityMapperService _activityMapperService;

    public GetActivityCoreQueryHandler(
        IValidator<GetActivityCoreQuery> validator,
        IActivityPermissionChecker activityPermissionChecker,
        IAuthorizedFarmAdapter authorizedFarmAdapter,
        IActivityRepository activityRepository,
        IActivityMapperService activityMapperService)
    {
        _validator = validator;
        _activityPermissionChecker = activityPermissionChecker;
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _activityRepository = activityRepository;
        _activityMapperService = activityMapperService;
    }

    public async Task<Result<ActivityCore>> HandleAsync(GetActivityCoreQuery query, CancellationToken cancellationToken = default)
    {
        // Validation runs first, so a query with an empty ActivityId or UserId never reaches the
        // permission check or the repository.
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (validationResult.IsValid is false)
        {
            return validationResult.ToErrors();
        }

        var permissionResult = await _activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);

        if (permissionResult.IsError)
        {
            return permissionResult.Errors;
        }

        // The activity is loaded before the farm check, so an unknown id yields NotFound whatever
        // farms the user holds.
        var action = await _activityRepository.GetActivityAsync(query.ActivityId, loadingLevel: Enums.ActivityLoadingLevel.WithCore, cancellationToken);

        if (action is null)
        {
            return ActivityErrors.NotFound(query.ActivityId);
        }

        var authorizedFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(query.UserId, cancellationToken);

        // Access needs a farm whose group equals the activity's group. For example, an activity in
        // group 7 passes for a user with farms in groups 3 and 7. An activity with a null group, a
        // null farm list or an empty farm list all fail.
        if (authorizedFarms is null || authorizedFarms.Any(af => action.FarmGroupId is not null && af.FarmGroupId == action.FarmGroupId) is false)
        {
            return ActivityErrors.NoFarmAuthorized();
        }

        var activityCore = await _activityMapperService.ToActivityCoreAsync(action, query.UserId, cancellationToken);

        return activityCore;
    }
}
