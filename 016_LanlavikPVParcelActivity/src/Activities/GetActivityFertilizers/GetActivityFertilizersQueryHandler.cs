/*
 * Returns the fertilizer entries of one activity. It validates the query, checks select
 * permission, loads the activity with its fertilizer data, and confirms that one of the user's
 * authorized farms shares the activity's farm group. It then passes the activity's action supports
 * and supplies together to the fertilizer service, which builds the FertiActivity list for the
 * user. Any failed step returns its error and skips the rest.
 */
using FluentValidation;

using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityFertilizers;

internal sealed class GetActivityFertilizersQueryHandler : IQueryHandler<GetActivityFertilizersQuery, IReadOnlyCollection<FertiActivity>>
{
    private readonly IValidator<GetActivityFertilizersQuery> _validator;
    private readonly IActivityFertilizerService _activityFertilizerService;
    private readonly IActivityPermissionChecker _activityPermissionChecker;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IActivityRepository _activityRepository;

    public GetActivityFertilizersQueryHandler(
        IValidator<GetActivityFertilizersQuery> validator,
        IActivityFertilizerService activityFertilizerService,
        IActivityPermissionChecker activityPermissionChecker,
        IAuthorizedFarmAdapter authorizedFarmAdapter,
        IActivityRepository activityRepository)
    {
        _validator = validator;
        _activityFertilizerService = activityFertilizerService;
        _activityPermissionChecker = activityPermissionChecker;
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _activityRepository = activityRepository;
    }

    public async Task<Result<IReadOnlyCollection<FertiActivity>>> HandleAsync(GetActivityFertilizersQuery query, CancellationToken cancellationToken = default)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);

        if (validationResult.IsValid is false)
        {
            return validationResult.ToErrors();
        }

        // The permission check takes no query data, only the cancellation token.
        var permissionResult = await _activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);

        if (permissionResult.IsError)
        {
            return permissionResult.Errors;
        }

        // WithFertilizers sets how much of the activity the repository loads, and the supports and
        // supplies read below depend on it.
        var action = await _activityRepository.GetActivityAsync(query.ActivityId, loadingLevel: Enums.ActivityLoadingLevel.WithFertilizers, cancellationToken);

        if (action is null)
        {
            return ActivityErrors.NotFound(query.ActivityId);
        }

        var authorizedFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(query.UserId, cancellationToken);

        // A null farm list and a list with no farm in the activity's group both give
        // NoFarmAuthorized.
        if (authorizedFarms is null || authorizedFarms.Any(af => action.FarmGroupId is not null && af.FarmGroupId == action.FarmGroupId) is false)
        {
            return ActivityErrors.NoFarmAuthorized();
        }

        // Supports and supplies go in together, so the service works from both collections at
        // once, and the user id is passed on as well.
        var fertilizers = await _activityFertilizerService.ToActivityFertilizersAsync(action.ActionSupports, action.ActionSupplies, query.UserId, cancellationToken);

        return Result.Success<IReadOnlyCollection<FertiActivity>>(fertilizers);
    }
}
