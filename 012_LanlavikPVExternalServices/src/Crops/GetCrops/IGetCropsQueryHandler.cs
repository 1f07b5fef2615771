using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Crops.GetCrops;

/// <summary>
/// Interface de gestion de la requête des objets de culture.
/// </summary>
public interface IGetCropsQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération des objets de culture.
    /// </summary>
    /// <param name="query">Objet de requête de récupération des objets de culture.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Les objets de culture.</returns>
    Task<Result<IPaginationOffset<GetCropResponse>>> Handle(GetCropsQuery query, CancellationToken cancellationToken);
}
