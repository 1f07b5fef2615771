using Lanlavik.PV.ExternalServices.Harvests.GetHarvestProducts;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Harvests.Abstractions;

/// <summary>
/// Stratégie pour récupérer les produits de récolte.
/// </summary>
public interface IGetHarvestProductsStrategy : IGetStrategy<IPaginationOffset<GetHarvestProductResponse>>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération des produits de récolte.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération des produits de récolte.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération des produits de récolte.
    /// </summary>
    /// <param name="query">Requête de récupération des produits de récolte.</param>
    void Initialize(GetHarvestProductsQuery query);
}
