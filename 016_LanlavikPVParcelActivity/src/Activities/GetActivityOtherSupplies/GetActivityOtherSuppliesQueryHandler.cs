/*
 * Returns the other supplies used on one activity as OtherSupplyActivity items. The handler
 * validates the query, checks select permission, loads the activity with its other supplies, and
 * requires one of the user's authorized farms to share the activity's farm group, returning errors
 * at the first failed step. Only after all checks pass does the supply service build the result
 * from the activity's supports and supplies together with the requesting user's id.
 */
using FluentValidation;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityOtherSupplies;

internal sealed class GetActivityOtherSuppliesQueryHandler :
    IQueryHandler<GetActivityOtherSuppliesQuery, IReadOnlyCollection<OtherSupplyActivity>>,
    IRequestHandler<GetActivityOtherSuppliesQuery, Result<IReadOnlyCollection<OtherSupplyActivity>>>
{
    private readonly IValidator<GetActivityOtherSuppliesQuery> _validator;
    private readonly IActivityOtherSupplyService _activityOtherSupplyService;
    private readonly IActivityPermissionChecker _activityPermissionChecker;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IActivityRepository _activityRepository;

    public GetActivityOtherSuppliesQueryHandler(IValidator<GetActivityOtherSuppliesQuery> validator,
        IActivityOtherSupplyService activityOtherSupplyService,
        IActivityPermissionChecker activityPermissionChecker,
        IAuthorizedFarmAdapter authorizedFarmAdapter,
        IActivityRepository activityRepository)
    {
        _validator = validator;
        _activityOtherSupplyService = activityOtherSupplyService;
        _activityPermissionChecker = activityPermissionChecker;
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _activityRepository = activityRepository;
    }

    public async Task<Result<IReadOnlyCollection<OtherSupplyActivity>>> HandleAsync(GetActivityOtherSuppliesQuery query, CancellationToken cancellationToken = default)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
            return validationResult.ToErrors();
        
        // Checked before the activity is read, so callers lacking select permission never trigger
        // a repository load.
        var permissionCheckResult = await _activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);
        if (permissionCheckResult.IsError)
            return permissionCheckResult.Errors;
        
        var actionDto = await _activityRepository.GetActivityAsync(query.ActivityId, ActivityLoadingLevel.WithOtherSupplies, cancellationToken);
        if (actionDto is null)
            return ActivityErrors.NotFound(query.ActivityId);
        
        var authorizedFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(query.UserId, cancellationToken);
        // A null farm list is handled like an empty one; either way the request fails unless some
        // farm has the activity's FarmGroupId.
        if (authorizedFarms is null || !authorizedFarms.Any(af => af.FarmGroupId == actionDto.FarmGroupId))
            return ActivityErrors.NoFarmAuthorized();
        
        // The service receives both ActionSupports and ActionSupplies as well as the UserId, and
        // its result is wrapped as a success with no further checks.
        return Result.Success(await _activityOtherSupplyService.ToActivityOtherSuppliesAsync(actionDto.ActionSupports, actionDto.ActionSupplies, query.UserId, cancellationToken));
    }
}
