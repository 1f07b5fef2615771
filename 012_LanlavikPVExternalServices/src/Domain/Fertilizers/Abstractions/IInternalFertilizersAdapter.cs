using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Domain.Fertilizers.Abstractions;

/// <summary>
/// Adapter interne des engrais.
/// </summary>
public interface IInternalFertilizersAdapter
{
    /// <summary>
    /// Récupère les engrais selon un filtre.
    /// </summary>
    /// <param name="filter">Filtre appliqué à la recherche d'engrais.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> engrais récupérés.</returns>
    Task<Result<IPaginationOffset<GetFertilizerResponse>>> GetFertilizersAsync(FertilizersFilters filter, CancellationToken cancellationToken);
}
