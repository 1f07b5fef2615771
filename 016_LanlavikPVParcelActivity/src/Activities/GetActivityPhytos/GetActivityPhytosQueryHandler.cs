/*
 * Answers a query for the phyto products of one activity. Unlike the other handlers here, it
 * checks the select permission before validating the query, so a caller without permission gets
 * the permission errors even for an invalid query. The activity is then loaded with its phytos,
 * and the user's authorized farms must include the activity's farm group. Finally the supports and
 * supplies go to the phyto service together with the user id.
 */
using FluentValidation;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityPhytos;

internal sealed class GetActivityPhytosQueryHandler : IQueryHandler<GetActivityPhytosQuery, IEnumerable<PhytoActivity>>
{
    private readonly IValidator<GetActivityPhytosQuery> _validator;
    private readonly IActivityPhytoService _activityPhytosService;
    private readonly IActivityPermissionChecker _activityPermissionChecker;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IActivityRepository _activityRepository;

    public GetActivityPhytosQueryHandler(
        IValidator<GetActivityPhytosQuery> validator,
        IActivityPhytoService activityPhytosService,
        IActivityPermissionChecker activityPermissionChecker,
        IAuthorizedFarmAdapter authorizedFarmAdapter,
        IActivityRepository activityRepository)
    {
        _validator = validator;
        _activityPhytosService = activityPhytosService;
        _activityPermissionChecker = activityPermissionChecker;
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _activityRepository = activityRepository;
    }

    public async Task<Result<IEnumerable<PhytoActivity>>> HandleAsync(
        GetActivityPhytosQuery query,
        CancellationToken cancellationToken = default)
    {
        var hasPermission = await _activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);
        if (hasPermission.IsError)
            return hasPermission.Errors;

        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
            return validationResult.ToErrors();

        var action = await _activityRepository.GetActivityAsync(query.ActivityId, Enums.ActivityLoadingLevel.WithPhytos, cancellationToken);
        if (action == null)
            return ActivityErrors.NotFound(query.ActivityId);

        var authorizedFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(query.UserId, cancellationToken);
        // NoFarmAuthorized is returned when the farm list is null, empty, or has no farm in the
        // activity's farm group.
        if (authorizedFarms == null || !authorizedFarms.Any(af => af.FarmGroupId == action.FarmGroupId))
            return ActivityErrors.NoFarmAuthorized();

        // Both ActionSupports and ActionSupplies are passed along with the user id, and the
        // mapping is awaited, unlike the equipment mapping.
        var phytos = await _activityPhytosService.ToActivityPhytosAsync(action.ActionSupports, action.ActionSupplies, query.UserId, cancellationToken);
        // AsEnumerable makes Result.Success infer IEnumerable<PhytoActivity>, which is the
        // handler's declared result type.
        return Result.Success(phytos.AsEnumerable());
    }
}
