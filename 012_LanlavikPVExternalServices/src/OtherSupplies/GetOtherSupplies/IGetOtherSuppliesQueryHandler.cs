using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupplies;

/// <summary>
/// Interface de gestion de la requête des matières hors récoltes.
/// </summary>
public interface IGetOtherSuppliesQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération des matières hors récoltes.
    /// </summary>
    /// <param name="query">Objet de requête de récupération des matières hors récoltes.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Les matières hors récoltes.</returns>
    Task<Result<IPaginationOffset<GetOtherSupplyResponse>>> Handle(GetOtherSuppliesQuery query, CancellationToken cancellationToken);
}
