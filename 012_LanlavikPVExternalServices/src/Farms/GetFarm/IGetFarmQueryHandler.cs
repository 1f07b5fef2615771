using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

/// <summary>
/// Interface de gestion de la requête d'un siège d'exploitation.
/// </summary>
public interface IGetFarmQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération du siège d'exploitation.
    /// </summary>
    /// <param name="query">Objet de requête de récupération d'un siège d'exploitation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Un siège d'exploitation.</returns>
    Task<Result<GetFarmResponse>> Handle(GetFarmQuery query, CancellationToken cancellationToken);
}
