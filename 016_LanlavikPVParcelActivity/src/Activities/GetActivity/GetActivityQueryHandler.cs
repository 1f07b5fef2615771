using FluentValidation;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivity;

/// <summary>
/// Record unique d'un <see cref="GetActivityQuery"/>.
/// </summary>
/// <param name="ActivityId">Référence de <see cref="BusinessEntities.Activity">Action</see>.</param>
/// <param name="UserId">Pour contrôler les droits.</param>
internal sealed record GetActivityQuery(
    Guid ActivityId,
    Guid UserId
) : IQuery<Activity>;

/// <summary>
/// Requête permettant de récupérer une <see cref="Activity">action</see>.
/// </summary>
internal sealed class GetActivityQueryHandler(
    IValidator<GetActivityQuery> validator,
    IActivityPermissionChecker activityPermissionChecker,
    IAuthorizedFarmAdapter authorizedFarmAdapter,
    IActivityRepository activityRepository,
    IActivityMapperService activityMapperService
) : IQueryHandler<GetActivityQuery, Activity>
{
    /// <summary>
    /// Validateur employé pour vérifier la validité de la référence envoyée.
    /// </summary>
    private readonly IValidator<GetActivityQuery> _validator = validator;

    /// <summary>
    /// Vérificateur de permission appliquant la notion de droitable.
    /// </summary>
    private readonly IActivityPermissionChecker _droitableActivityPermissionChecker = activityPermissionChecker;

    /// <summary>Vérificateur de permission pour les exploitations sélèctionnable.</summary>
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter = authorizedFarmAdapter;

    /// <summary>Gère les accès aux données.</summary>
    private readonly IActivityRepository _droitableActivityRepository = activityRepository;

    /// <summary>Gère les transformations de Activity.</summary>
    private readonly IActivityMapperService _activityMapperService = activityMapperService;

    /// <summary>
    /// Fonction appelée par le bus pour requêter.
    /// </summary>
    /// <param name="query">La requête à traiter.</param>
    /// <param name="cancellationToken">Token d'annulation.</param>
    /// <returns>Une <see cref="Result{TSuccess}"/>.</returns>
    public async Task<Result<Activity>> HandleAsync(GetActivityQuery query, CancellationToken cancellationToken = default)
    {
        // 1/ Validation des éléments métier
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        // Validation runs first, so repository and permission calls never see an empty ActivityId
        // or UserId. The first failing rule ends validation.
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // 2/ Vérification de la permission via le droit
        var permissionResult = await _droitableActivityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);
        // The select permission is checked before any load, so a user without it learns nothing
        // about whether the activity exists.
        if (permissionResult.IsError)
        {
            return permissionResult.Errors!;
        }

        // ActivityLoadingLevel.All loads the whole activity, which the mapper at the end receives
        // as is.
        var actionDTO =
            await _droitableActivityRepository.GetActivityAsync(query.ActivityId, ActivityLoadingLevel.All, cancellationToken);
        var action = actionDTO;
        // A missing activity gives NotFound before any farm check, so the farm lookup runs only
        // for activities that exist.
        if (action is null)
        {
            return ActivityErrors.NotFound(query.ActivityId);
        }

        var authoirizedsFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(query.UserId, cancellationToken);
        // A null farm list or an empty one both deny access: All over an empty sequence is true.
        // Access is granted when at least one authorized farm has the activity's FarmGroupId.
        if (authoirizedsFarms == null || authoirizedsFarms.All(af => af.FarmGroupId != action.FarmGroupId))
        {
            return ActivityErrors.NoFarmAuthorized();
        }

        // 3/ Mapping vers le résultat
        return await _activityMapperService.ToActivityAsync(action, query.UserId, cancellationToken);
    }
}
