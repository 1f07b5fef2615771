/*
 * Answers a query for the seeds and plants of one activity. The query is validated first, then the
 * select permission is checked, then the activity is loaded at the seeds-and-plants level and must
 * exist. The user's authorized farms must include the activity's farm group. The first failing
 * step returns its errors and the later steps never run. Supports and supplies then go to the seed
 * and plant service with the user id.
 */
using FluentValidation;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivitySeedsPlants;

internal sealed class GetActivitySeedsPlantsQueryHandler : IQueryHandler<GetActivitySeedsPlantsQuery, IReadOnlyCollection<SeedPlantActivity>>
{
    private readonly IValidator<GetActivitySeedsPlantsQuery> _validator;
    private readonly IActivitySeedPlantService _activitySeedPlantService;
    private readonly IActivityPermissionChecker _activityPermissionChecker;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IActivityRepository _activityRepository;

    public GetActivitySeedsPlantsQueryHandler(
        IValidator<GetActivitySeedsPlantsQuery> validator,
        IActivitySeedPlantService activitySeedPlantService,
        IActivityPermissionChecker activityPermissionChecker,
        IAuthorizedFarmAdapter authorizedFarmAdapter,
        IActivityRepository activityRepository
        )
    {
        _validator = validator;
        _activitySeedPlantService = activitySeedPlantService;
        _activityPermissionChecker = activityPermissionChecker;
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _activityRepository = activityRepository;
    }

    public async Task<Result<IReadOnlyCollection<SeedPlantActivity>>> HandleAsync(
        GetActivitySeedsPlantsQuery query,
        CancellationToken cancellationToken = default)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
            return validationResult.ToErrors();

        var hasPermission = await _activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);
        if (hasPermission.IsError)
            return hasPermission.Errors;

        // A missing activity ends in NotFound with the requested id, before the farm lookup runs.
        var action = await _activityRepository.GetActivityAsync(query.ActivityId, Enums.ActivityLoadingLevel.WithSeedsPlants, cancellationToken);
        if (action == null)
            return ActivityErrors.NotFound(query.ActivityId);

        var authorizedFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(query.UserId, cancellationToken);

        // A farm list that is null, empty or without the activity's FarmGroupId yields
        // NoFarmAuthorized. Extra farms in other groups do no harm as long as one farm matches.
        if (authorizedFarms == null || !authorizedFarms.Any(af => af.FarmGroupId == action.FarmGroupId))
            return ActivityErrors.NoFarmAuthorized();

        var seedsPlants = await _activitySeedPlantService.ToActivitySeedsPlantsAsync(action.ActionSupports, action.ActionSupplies, query.UserId, cancellationToken);

        // The service result is wrapped as returned, typed as the handler's read-only collection.
        return Result.Success(seedsPlants);
    }
}
