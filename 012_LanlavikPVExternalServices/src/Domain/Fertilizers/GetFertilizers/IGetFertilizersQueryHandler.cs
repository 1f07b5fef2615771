using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Domain.Fertilizers.GetFertilizers;

/// <summary>
/// Interface de gestion de la requête des engrais.
/// </summary>
public interface IGetFertilizersQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération des engrais.
    /// </summary>
    /// <param name="query">Objet de requête de récupération des engrais.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Les engrais.</returns>
    Task<Result<IPaginationOffset<GetFertilizerResponse>>> Handle(GetFertilizersQuery query, CancellationToken cancellationToken);
}
