using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Crops.Abstractions;

/// <summary>
/// Adapter interne des objets de culture.
/// </summary>
public interface IInternalCropsAdapter
{
    /// <summary>
    /// Récupère tous les objets de culture.
    /// </summary>
    /// <param name="filter">Filtre les objets de culture.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Objets de culture.</returns>
    Task<Result<IPaginationOffset<GetCropResponse>>> GetCropsAsync(CropsFilters filter, CancellationToken cancellationToken);

    /// <summary>
    /// Récupère un objet de culture par son identifiant.
    /// </summary>
    /// <param name="cropId">Identifiant unique de l'objet de culture.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Objet de culture.</returns>
    Task<Result<GetCropResponse>> GetCropAsync(Guid cropId, CancellationToken cancellationToken);
}
