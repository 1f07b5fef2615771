using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.FarmLabors.Abstractions;

/// <summary>
/// Adapter interne des salariés.
/// </summary>
public interface IInternalFarmLaborsAdapter
{
    /// <summary>
    /// Récupère les salariés selon un filtre.
    /// </summary>
    /// <param name="filter">Filtre appliqué à la recherche de salariés.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> salariés récupérés.</returns>
    Task<Result<IPaginationOffset<GetFarmLaborResponse>>> GetFarmLaborsAsync(FarmLaborsFilters filter, CancellationToken cancellationToken);
}
