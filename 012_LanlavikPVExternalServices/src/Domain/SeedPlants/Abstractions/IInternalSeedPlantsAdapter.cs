using Lanlavik.PV.ExternalServices.Domain.SeedPlants.GetSeedPlants;
using Lanlavik.PV.ExternalServices.SeedPlants;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Domain.SeedPlants.Abstractions;

/// <summary>
/// Adapter interne des plants.
/// </summary>
public interface IInternalSeedPlantsAdapter
{
    /// <summary>
    /// Récupère les plants selon un filtre.
    /// </summary>
    /// <param name="filter">Filtre appliqué à la recherche de plants.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> plants récupérés.</returns>
    Task<Result<IPaginationOffset<GetSeedPlantResponse>>> GetSeedPlantsAsync(SeedPlantsFilters filter, CancellationToken cancellationToken);
}
