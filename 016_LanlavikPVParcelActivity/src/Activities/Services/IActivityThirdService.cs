using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

namespace Lanlavik.PV.ParcelActivity.Activities.Services;

/// <summary>
/// Splits the thirds of an intervention into in-house labour and agricultural contractors, each
/// looked up for the connected user.
/// </summary>
public interface IActivityThirdService
{
    /// <summary>
    /// Récupère les main d'oeuvre en interne.
    /// </summary>
    /// <param name="actionSupportThirds">Les tiers associés à une intervention.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les activities Farm Labor.</returns>
    Task<IReadOnlyCollection<ActivityFarmLabor>> GetFarmLaborsAsync(IEnumerable<ActionSupportThirdDTO> actionSupportThirds, Guid userId,  CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les entreprises de travaux agricoles en interne.
    /// </summary>
    /// <param name="actionSupportThirds">Les tiers associés à une intervention.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les activities Agricultural Contractor.</returns>
    Task<IReadOnlyCollection<ActivityAgriculturalContractor>> GetAgriculturalContractorsAsync(IEnumerable<ActionSupportThirdDTO> actionSupportThirds, Guid userId,  CancellationToken cancellationToken = default);
}
