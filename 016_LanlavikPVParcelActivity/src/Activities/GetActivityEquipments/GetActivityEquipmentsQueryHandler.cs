/*
 * Answers a query for the equipment used by one activity. The request is validated, the caller's
 * select permission is checked, the activity is loaded with its equipment, and the user must be
 * authorized on a farm in the activity's farm group. Each check that fails returns its errors at
 * once and skips the later steps. Only then is the equipment of every action support flattened and
 * mapped into the result.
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

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityEquipments;

internal sealed class GetActivityEquipmentsQueryHandler : IQueryHandler<GetActivityEquipmentsQuery, IReadOnlyCollection<EquipmentActivity>>
{
    private readonly IValidator<GetActivityEquipmentsQuery> _validator;
    private readonly IActivityRepository _activityRepository;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IActivityPermissionChecker _activityPermissionChecker;
    private readonly IActivityEquipmentService _activityEquipmentService;

    public GetActivityEquipmentsQueryHandler(
        IValidator<GetActivityEquipmentsQuery> validator,
        IActivityRepository activityRepository,
        IAuthorizedFarmAdapter authorizedFarmAdapter,
        IActivityPermissionChecker activityPermissionChecker,
        IActivityEquipmentService activityEquipmentService
        )
    {
        _validator = validator;
        _activityRepository = activityRepository;
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _activityPermissionChecker = activityPermissionChecker;
        _activityEquipmentService = activityEquipmentService;
    }

    public async Task<Result<IReadOnlyCollection<EquipmentActivity>>> HandleAsync(GetActivityEquipmentsQuery request, CancellationToken cancellationToken = default)
    {
        var validationResult = await _validator.ValidateAsync(request, cancellationToken);
        if (!validationResult.IsValid)
            return validationResult.ToErrors();

        var hasPermission = await _activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);
        if (hasPermission.IsError)
            return hasPermission.Errors;

        // The activity is read at the WithEquipments level, and the steps below read only its
        // FarmGroupId, its ActionSupports and their equipment.
        var action = await _activityRepository.GetActivityAsync(request.ActivityId, ActivityLoadingLevel.WithEquipments, cancellationToken);
        if (action == null)
            return ActivityErrors.NotFound(request.ActivityId);

        var authorizedFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(request.UserId, cancellationToken);

        // A null or empty farm list fails the same way as a list with no match. For example, with
        // farms in groups A and B and the activity in group C, Any is false and NoFarmAuthorized
        // is returned.
        if (authorizedFarms == null || !authorizedFarms.Any(af => af.FarmGroupId == action.FarmGroupId))
            return ActivityErrors.NoFarmAuthorized();

        // The spread gathers the equipment of all supports into one collection before mapping.
        // With no supports, the service gets an empty collection.
        var equipments = _activityEquipmentService.ToActivityEquipments(
            [.. action.ActionSupports.SelectMany(actionSupport => actionSupport.ActionSupportEquipments)]);

        return Result.Success(equipments);
    }
}
