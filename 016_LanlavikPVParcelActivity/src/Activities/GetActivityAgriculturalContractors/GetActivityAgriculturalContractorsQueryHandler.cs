/*
 * Returns the agricultural contractors recorded on one activity, after checking that the caller
 * may see it. The request is validated, the select permission is checked, and the activity is
 * loaded with its third-party rows. The user's authorized farms must then include the activity's
 * farm group. Only then are the third-party rows of every action support handed to the third-party
 * service. Each failed step returns its error at once, so no later step runs.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

using FluentValidation;
using FluentValidation.Results;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityAgriculturalContractors;

/// <inheritdoc/>
internal sealed class GetActivityAgriculturalContractorsQueryHandler : IQueryHandler<GetActivityAgriculturalContractorsQuery, IReadOnlyCollection<ActivityAgriculturalContractor>>
{
    private readonly IValidator<GetActivityAgriculturalContractorsQuery> _validator;
    private readonly IActivityRepository _activityRepository;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IActivityPermissionChecker _activityPermissionChecker;
    private readonly IActivityThirdService _activityThirdService;

    public GetActivityAgriculturalContractorsQueryHandler(IValidator<GetActivityAgriculturalContractorsQuery> validator, IActivityRepository activityRepository, IAuthorizedFarmAdapter authorizedFarmAdapter, IActivityPermissionChecker activityPermissionChecker, IActivityThirdService activityThirdService)
    {
        this._validator = validator;
        this._activityRepository = activityRepository;
        this._authorizedFarmAdapter = authorizedFarmAdapter;
        this._activityPermissionChecker = activityPermissionChecker;
        this._activityThirdService = activityThirdService;
    }

    /// <inheritdoc/>
    public async Task<Result<IReadOnlyCollection<ActivityAgriculturalContractor>>> HandleAsync(GetActivityAgriculturalContractorsQuery request, CancellationToken cancellationToken = default)
    {
        ValidationResult validationResult = await this._validator.ValidateAsync(request, cancellationToken);

        // Validation runs first, so an invalid request returns its validation errors without
        // touching permissions or the repository.
        if (validationResult.IsValid == false)
        {
            return validationResult.ToErrors();
        }

        // This check does not depend on the requested activity; if it fails, its errors are passed
        // back unchanged.
        Result permissionCheck = await this._activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);

        if (permissionCheck.IsError)
        {
            return permissionCheck.Errors;
        }

        /*
         * Checking if user has permission for this activity.
         */

        ActionDTO action = await this._activityRepository.GetActivityAsync(request.ActivityId, ActivityLoadingLevel.WithThirds, cancellationToken);

        // A null result from the repository means no activity exists with that id.
        if (action is null)
        {
            return ActivityErrors.NotFound(request.ActivityId);
        }

        IEnumerable<AuthorizedFarm> authorizedFarms =
            await this._authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(request.UserId, cancellationToken);

        // A null farm list and a list with no farm in the activity's farm group both give the same
        // NoFarmAuthorized error.
        if (authorizedFarms is null
            || authorizedFarms.Any(af => af.FarmGroupId == action.FarmGroupId) == false)
        {
            return ActivityErrors.NoFarmAuthorized();
        }

        // The third-party rows of all action supports are flattened into one collection; a support
        // with no rows adds nothing, and the service gets the user id as well.
        IReadOnlyCollection<ActivityAgriculturalContractor> result =
            await this._activityThirdService.GetAgriculturalContractorsAsync(
                [
                    .. action.ActionSupports.SelectMany(actionSupport => actionSupport.ActionSupportThirds)
                ], request.UserId, cancellationToken);
        return Result.Success(result);
    }
}
