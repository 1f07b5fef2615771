using Lanlavik.PV.ExternalServices.SeedPlants;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Domain.SeedPlants.GetSeedPlants;

/// <summary>
/// Interface de gestion de la requête des plants.
/// </summary>
public interface IGetSeedPlantsQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération des plants.
    /// </summary>
    /// <param name="query">Objet de requête de récupération des plants.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Les plants.</returns>
    Task<Result<IPaginationOffset<GetSeedPlantResponse>>> Handle(GetSeedPlantsQuery query, CancellationToken cancellationToken);
}
