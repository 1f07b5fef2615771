using Lanlavik.PV.ParcelActivity.Adapters.Entities;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Interface métier proposant des méthodes pour récupérer des entités autres.
/// </summary>
public interface IOtherSupplyAdapter
{
    /// <summary>
    /// Récupère les autres à partir de leurs ids.
    /// </summary>
    /// <param name="otherSupplyIds">Les id des autres à récupérer.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les autres.</returns>
    Task<Result<IPaginationOffset<OtherSupply>>> GetOtherSuppliesAsync(IEnumerable<Guid> otherSupplyIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère une autre à partir de son id.
    /// </summary>
    /// <param name="otherSupplyId">Les id de l'autre.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>L'autre.</returns>
    ValueTask<OtherSupply> GetOtherSupplyCachedAsync(Guid otherSupplyId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère des autres áprtir de leurs ids.
    /// </summary>
    /// <param name="otherSupplyIds">Les id des autres.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les autres.</returns>
    Task<IReadOnlyCollection<OtherSupply>> GetOtherSuppliesCachedAsync(IEnumerable<Guid> otherSupplyIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
