
/*
 * Answers a filtered, paged activity search for one user. The query is validated first, then the
 * caller's select permission is checked, and each failure returns its errors at once. The
 * requested farms are then narrowed to those the user is authorized for. If none remain, an empty
 * page comes back without reaching the repository. Otherwise a criteria object carrying the
 * remaining filters and the pagination is sent to the repository, and each returned record is
 * mapped to an Activity for that user.
 */
using FluentValidation;

using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivitiesFilters;

internal sealed class GetActivitiesFiltersQueryHandler(IValidator<GetActivitiesFiltersQuery> validator, IActivityPermissionChecker activityPermissionChecker, IAuthorizedFarmAdapter authorizedFarmAdapter, IActivityRepository activityRepository, IActivityMapperService activityMapperService)
    : IQueryHandler<GetActivitiesFiltersQuery, IPaginationOffset<Activity>>
{
    private readonly IValidator<GetActivitiesFiltersQuery> validator = validator;
    private readonly IActivityPermissionChecker activityPermissionChecker = activityPermissionChecker;
    private readonly IAuthorizedFarmAdapter authorizedFarmAdapter = authorizedFarmAdapter;
    private readonly IActivityRepository activityRepository = activityRepository;
    private readonly IActivityMapperService activityMapperService = activityMapperService;

    public async Task<Result<IPaginationOffset<Activity>>> HandleAsync(GetActivitiesFiltersQuery query, CancellationToken cancellationToken = default)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);

        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        var hasPermission = await activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);

        if (hasPermission.IsError)
        {
            return hasPermission.Errors;
        }

        var authorizedFarms = await authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(query.UserId, cancellationToken);
        // A null answer from the adapter is treated as no authorized farms, which leads to the
        // empty page below.
        var authorizedFarmIdSet = authorizedFarms?.Select(af => af.Id).ToHashSet() ?? new HashSet<Guid>();

        var farmIds = query.FarmIds?.ToHashSet() ?? new HashSet<Guid>();
        // An absent or empty FarmIds list selects every authorized farm; otherwise only the
        // overlap is kept. Example: authorized {A, B}, requested {B, C} gives {B}, and C is
        // dropped without an error.
        var authorizedSelectedFarmIds = authorizedFarmIdSet.Where(afId => farmIds.Count == 0 || farmIds.Contains(afId)).ToHashSet();

        // An empty result is still a success, echoing the requested Page and Limit so callers page
        // normally.
        if (authorizedSelectedFarmIds == null || authorizedSelectedFarmIds.Count <= 0)
        {
            return new PaginationOffset<Activity>
            {
                Results = [],
                Page = query.Page,
                Limit = query.Limit
            };
        }

        var paginationParameter = new PaginationParameter(query.Page, query.Limit, query.Sort);

        var criteria = new GetActivitiesCriteria
        {
            FieldIds = query.FieldIds,
            FarmIds = authorizedSelectedFarmIds,
            HarvestYearId = query.HarvestYearId,
            OperationIds = query.OperationIds,
            Status = query.Status,
            ActivityIds = query.ActivityIds,
            FromDateTime = query.FromDateTime,
            DomainId = query.DomainId,
            PaginationParameter = paginationParameter
        };

        var actionsDTO = await activityRepository.GetActivitiesAsync(criteria, cancellationToken);
        // Each paged record is converted by the async mapper, which receives the caller's UserId.
        var activities = await actionsDTO.MapSelectAsync(actionDTO => activityMapperService.ToActivityAsync(actionDTO, query.UserId, cancellationToken));

        return Result.Success(activities);
    }
}
