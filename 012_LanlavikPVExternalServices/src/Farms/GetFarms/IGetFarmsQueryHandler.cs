using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarms;

/// <summary>
/// Interface de gestion de la requête des sièges d'exploitation.
/// </summary>
public interface IGetFarmsQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération des sièges d'exploitation.
    /// </summary>
    /// <param name="query">Objet de requête de récupération des sièges d'exploitation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Les sièges d'exploitation.</returns>
    Task<Result<IPaginationOffset<GetFarmResponse>>> Handle(GetFarmsQuery query, CancellationToken cancellationToken);
}
