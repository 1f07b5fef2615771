/*
 * Returns the harvest movements recorded on one activity, after a fixed chain of checks that each
 * return errors early. The query is validated, the caller's select permission is checked, the
 * activity is loaded with its harvest movements, and the user's authorized farms must include the
 * activity's farm group. Only then does the movement service convert the activity's supports into
 * HarvestMovement items. Each dependency is injected through the constructor and kept in a
 * readonly field, and the handler holds no other state.
 */
using FluentValidation;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityHarvestMovements;

internal sealed class GetActivityHarvestMovementsQueryHandler : 
    IQueryHandler<GetActivityHarvestMovementsQuery, IReadOnlyCollection<HarvestMovement>>, 
    IRequestHandler<GetActivityHarvestMovementsQuery, Result<IReadOnlyCollection<HarvestMovement>>>
{
    private readonly IValidator<GetActivityHarvestMovementsQuery> _validator;
    private readonly IActivityRepository _activityRepository;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IActivityPermissionChecker _activityPermissionChecker;
    private readonly IActivityHarvestedMovementService _activityHarvestedMovementService;

    public GetActivityHarvestMovementsQueryHandler(
        IValidator<GetActivityHarvestMovementsQuery> validator,
        IActivityRepository activityRepository, 
        IAuthorizedFarmAdapter authorizedFarmAdapter, 
        IActivityPermissionChecker activityPermissionChecker, 
        IActivityHarvestedMovementService activityHarvestedMovementService)
    {
        _validator = validator;
        _activityRepository = activityRepository;
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _activityPermissionChecker = activityPermissionChecker;
        _activityHarvestedMovementService = activityHarvestedMovementService;
    }

    public async Task<Result<IReadOnlyCollection<HarvestMovement>>> HandleAsync(GetActivityHarvestMovementsQuery request, CancellationToken cancellationToken = default)
    {
        var validationResult = await _validator.ValidateAsync(request, cancellationToken);
        if (!validationResult.IsValid)
            return validationResult.ToErrors();
        
        // Permission is checked before any repository read, so a caller without select rights gets
        // the checker's errors without the activity being loaded.
        var permissionCheckResult = await _activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);
        if (permissionCheckResult.IsError)
            return permissionCheckResult.Errors;
        
        // The loading level picks what the repository loads with the activity; the conversion
        // below reads ActionSupports from it.
        var actionDto = await _activityRepository.GetActivityAsync(request.ActivityId, ActivityLoadingLevel.WithHarvestMovements, cancellationToken);
        if (actionDto is null)
            return ActivityErrors.NotFound(request.ActivityId);
        
        var authorizedFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(request.UserId, cancellationToken);
        // A null farm list counts the same as a list with no match: access needs at least one
        // authorized farm whose FarmGroupId equals the activity's.
        if (authorizedFarms is null || !authorizedFarms.Any(af => af.FarmGroupId == actionDto.FarmGroupId))
            return ActivityErrors.NoFarmAuthorized();
        
        var harvestedMovements = await _activityHarvestedMovementService.ToHarvestedMovementsAsync(actionDto.ActionSupports, cancellationToken);
        
        return Result.Success(harvestedMovements);
    }
}
