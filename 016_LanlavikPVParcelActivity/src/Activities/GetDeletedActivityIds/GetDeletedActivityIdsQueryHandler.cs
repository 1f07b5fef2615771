using FluentValidation;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetDeletedActivityIds;

/// <summary>
/// Record immuable d'une requête <see cref="GetDeletedActivityIdsQuery"/>.
/// </summary>
/// <param name="DomainId">Identifiant du domaine.</param>
/// <param name="UserId">Pour contrôler les droits.</param>
/// <param name="FromDateTime">Date à partir de laquelle, il faut prendre les données.</param>
internal sealed record GetDeletedActivityIdsQuery(
    int DomainId,
    Guid UserId,
    DateTime? FromDateTime = null
) : IQuery<IReadOnlySet<Guid>>;

/// <summary>
/// Requête permettant de récupérer les identifiants des actions supprimées d'un domaine.
/// </summary>
internal sealed class GetDeletedActivityIdsQueryHandler(
    IValidator<GetDeletedActivityIdsQuery> validator,
    IActivityPermissionChecker activityPermissionChecker,
    IActivityRepository activityRepository
) : IQueryHandler<GetDeletedActivityIdsQuery, IReadOnlySet<Guid>>
{
    /// <summary>Validateur employé pour vérifier les entrées.</summary>
    private readonly IValidator<GetDeletedActivityIdsQuery> _validator = validator;

    /// <summary>Vérificateur de permission appliquant la notion de droitable.</summary>
    private readonly IActivityPermissionChecker _droitableActivityPermissionChecker = activityPermissionChecker;

    /// <summary>Gère les accès aux données.</summary>
    private readonly IActivityRepository _droitableActivityRepository = activityRepository;

    /// <summary>
    /// Fonction appelée par le bus pour actualiser.
    /// </summary>
    /// <param name="query">La requête à traiter avec éventuellement <see cref="GetDeletedActivityIdsQuery.FromDateTime"/> à prendre en compte.</param>
    /// <param name="cancellationToken">Token d'annulation.</param>
    /// <returns>Une <see cref="Result{TSuccess}"/> contenant les identifiants des actions supprimées du domaine.</returns>
    public async Task<Result<IReadOnlySet<Guid>>> HandleAsync(GetDeletedActivityIdsQuery query, CancellationToken cancellationToken = default)
    {
        // 1/ Validation des éléments métier
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        // Validation runs before the permission check, so an invalid DomainId or a non-UTC date
        // never reaches the permission checker.
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // 2/ Vérification de la permission via le droit
        var permissionResult = await _droitableActivityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);
        // Only the select permission is checked here. UserId is validated but takes no part in a
        // farm check, so any user holding the permission can list deletions for any domain.
        if (permissionResult.IsError)
        {
            return permissionResult.Errors!;
        }

        // 3/ Récupération des Actions supprimés
        return Result.Success(
            await _droitableActivityRepository.GetDeletedActivityIdsAsync(query.DomainId, query.FromDateTime, cancellationToken));
    }
}
