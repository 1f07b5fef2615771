using Lanlavik.PV.ExternalServices.Harvests.GetHarvestProducts;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Harvests.Abstractions;

/// <summary>
/// Adapter interne des produits de récolte.
/// </summary>
public interface IInternalHarvestProductsAdapter
{
    /// <summary>
    /// Récupère les produits de récolte selon un filtre.
    /// </summary>
    /// <param name="filter">Filtre appliqué à la recherche de produits de récolte.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> produits de récolte récupérés.</returns>
    Task<Result<IPaginationOffset<GetHarvestProductResponse>>> GetHarvestProductsAsync(HarvestProductsFilter filter, CancellationToken cancellationToken);

    /// <summary>
    /// Récupère un produit de récolte.
    /// </summary>
    /// <param name="harvestProductId">Identifiant unique du produit de récolte.</param>
    /// <param name="domainId">Identifiant unique du groupe lié.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> produit de récolte récupéré.</returns>
    Task<Result<GetHarvestProductResponse>> GetHarvestProductAsync(Guid harvestProductId, int domainId, CancellationToken cancellationToken);
}
