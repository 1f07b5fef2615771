using Lanlavik.PV.ExternalServices.Farms.GetFarm;
using Lanlavik.PV.ExternalServices.Farms.GetFarms;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Farms.Abstractions;

/// <summary>
/// Adapter interne des sièges d'exploitation.
/// </summary>
public interface IInternalFarmsAdapter
{
    /// <summary>
    /// Récupère les sièges d'exploitation selon un filtre.
    /// </summary>
    /// <param name="filter">Filtre appliqué à la recherche de sièges d'exploitation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> sièges d'exploitation récupérés.</returns>
    Task<Result<IPaginationOffset<GetFarmResponse>>> GetFarmsAsync(FarmsFilters filter, CancellationToken cancellationToken);

    /// <summary>
    /// Récupère un siège d'exploitation.
    /// </summary>
    /// <param name="farmId">Identifiant unique du siège d'exploitation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> siège d'exploitation récupéré.</returns>
    Task<Result<GetFarmResponse>> GetFarmAsync(Guid farmId, CancellationToken cancellationToken);

    /// <summary>
    /// Récupère les informations supplémentaires de contact d'un siège d'exploitation.
    /// </summary>
    /// <param name="farmId">Identifiant unique du siège d'exploitation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> informations supplémentaires de contact du siège d'exploitation récupéré.</returns>
    Task<Result<GetFarmContactDetailsResponse>> GetFarmContactDetailsAsync(Guid farmId, CancellationToken cancellationToken);
}
