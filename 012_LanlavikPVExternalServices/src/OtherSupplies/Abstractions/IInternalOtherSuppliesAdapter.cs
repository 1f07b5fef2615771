using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.Abstractions;

/// <summary>
/// Adapter interne des matières hors récoltes.
/// </summary>
public interface IInternalOtherSuppliesAdapter
{
    /// <summary>
    /// Récupère les matières hors récoltes selon un filtre.
    /// </summary>
    /// <param name="filter">Filtre appliqué à la recherche de matières hors récoltes.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> matières hors récoltes récupérés.</returns>
    Task<Result<IPaginationOffset<GetOtherSupplyResponse>>> GetOtherSuppliesAsync(OtherSuppliesFilters filter, CancellationToken cancellationToken);
}
