using Lanlavik.PV.ParcelActivity.Activities.Enums;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Interface métier proposant des méthodes pour récupérer des entités approvisionnements.
/// </summary>
public interface ISupplyAdapter
{
    /// <summary>
    /// Récupère la catégorie d'un approvisionnement.
    /// </summary>
    /// <param name="supplyId">L'id de l'approvisionnement.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Catégorie de l'approvisionnement.</returns>
    Task<SupplyCategories> GetSupplyCategoryIdAsync(Guid supplyId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère la catégorie d'un approvisionnement.
    /// </summary>
    /// <param name="supplyId">L'id de l'approvisionnement.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Catégorie de l'approvisionnement.</returns>
    ValueTask<SupplyCategories> GetSupplyCategoryIdCachedAsync(Guid supplyId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
