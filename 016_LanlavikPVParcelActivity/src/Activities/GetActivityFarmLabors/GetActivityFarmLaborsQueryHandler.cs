/*
 * Returns the farm labors attached to one activity. It runs validation, the select-permission
 * check, the activity load, and a match between the activity's farm group and one of the user's
 * authorized farms. It then collects every third of every action support and hands them, with the
 * user id, to the third service, which builds the labor entries.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

using FluentValidation;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityFarmLabors;

internal sealed class GetActivityFarmLaborsQueryHandler : IQueryHandler<GetActivityFarmLaborsQuery, IReadOnlyCollection<ActivityFarmLabor>>
{
    private readonly IValidator<GetActivityFarmLaborsQuery> _validator;
    private readonly IActivityRepository _activityRepository;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IActivityPermissionChecker _activityPermissionChecker;
    private readonly IActivityThirdService _activityThirdService;

    public GetActivityFarmLaborsQueryHandler(
        IValidator<GetActivityFarmLaborsQuery> validator,
        IActivityRepository activityRepository,
        IAuthorizedFarmAdapter authorizedFarmAdapter,
        IActivityPermissionChecker activityPermissionChecker,
        IActivityThirdService activityThirdService)
    {
        _validator = validator;
        _activityRepository = activityRepository;
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _activityPermissionChecker = activityPermissionChecker;
        _activityThirdService = activityThirdService;
    }


    public async Task<Result<IReadOnlyCollection<ActivityFarmLabor>>> HandleAsync(GetActivityFarmLaborsQuery request, CancellationToken cancellationToken = default)
    { 
        var validationResult = await _validator.ValidateAsync(request, cancellationToken);

        if (validationResult.IsValid is false)
        {
            return validationResult.ToErrors();
        }

        var permissionResult = await _activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);

        if (permissionResult.IsError)
        {
            return permissionResult.Errors;
        }

        // WithThirds sets how much of the activity the repository loads, and the flattening below
        // reads the support thirds.
        var activity = await _activityRepository.GetActivityAsync(request.ActivityId, Enums.ActivityLoadingLevel.WithThirds, cancellationToken);

        if (activity is null)
        {
            return ActivityErrors.NotFound(request.ActivityId);
        }

        var authorizedFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(request.UserId, cancellationToken);

        // An activity with no farm group matches no farm, so it is refused even for a user who
        // holds farms.
        if (authorizedFarms is null || authorizedFarms.Any(af => activity.FarmGroupId is not null && af.FarmGroupId == activity.FarmGroupId) is false)
        {
            return ActivityErrors.NoFarmAuthorized();
        }

        // SelectMany flattens the thirds across supports. Two supports holding 2 and 1 thirds give
        // a list of 3. An activity with no supports gives an empty list, which is still passed to
        // the service.
        var thirds = new List<DTOEntities.ActionSupportThirdDTO>();
        thirds.AddRange(activity.ActionSupports.SelectMany(actionSupport => actionSupport.ActionSupportThirds));

        var farmLabors = await _activityThirdService.GetFarmLaborsAsync(thirds, request.UserId, cancellationToken);

        // The explicit type argument wraps the service's labors as the read-only collection that
        // the handler's result type declares.
        return Result.Success<IReadOnlyCollection<ActivityFarmLabor>>(farmLabors);
    }
}
