using Lanlavik.PV.ExternalServices.Harvests.GetHarvestProduct;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Harvests.Abstractions;

/// <summary>
/// Stratégie pour récupérer un produit de récolte.
/// </summary>
public interface IGetHarvestProductStrategy : IGetStrategy<GetHarvestProductResponse>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération du produit de récolte.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération du produit de récolte.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération d'un produit de récolte.
    /// </summary>
    /// <param name="query">Requête de récupération produit de récolte.</param>
    void Initialize(GetHarvestProductQuery query);
}
