using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

/// <summary>
/// Interface de gestion de la requête des informations supplémentaires de contact d'un siège d'exploitation.
/// </summary>
public interface IGetFarmContactDetailsQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération des informations supplémentaires de contact d'un siège d'exploitation.
    /// </summary>
    /// <param name="query">Objet de requête de récupération d'un siège d'exploitation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Informations supplémentaires de contact d'un siège d'exploitation.</returns>
    Task<Result<GetFarmContactDetailsResponse>> Handle(GetFarmContactDetailsQuery query, CancellationToken cancellationToken);
}
