using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

namespace Lanlavik.PV.ParcelActivity.Activities.Services;

/// <summary>
/// Service gérant les mouvements de type "Récolte".
/// </summary>
public interface IActivityHarvestedMovementService
{
    /// <summary>
    /// Crée les mouvements associés aux interventions de type "Récolte" en entités métier.
    /// </summary>
    /// <param name="actionSupports">Les interventions.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler de façon asynchrone la tâche.</param>
    Task<IReadOnlyCollection<HarvestMovement>> ToHarvestedMovementsAsync(IEnumerable<ActionSupportDTO> actionSupports, CancellationToken cancellationToken = default);
}
