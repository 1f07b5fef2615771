using Lanlavik.PV.ExternalServices.Domain.SeedPlants.GetSeedPlants;
using Lanlavik.PV.ExternalServices.SeedPlants;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Domain.SeedPlants.Abstractions;

/// <summary>
/// Stratégie pour récupérer les plants.
/// </summary>
public interface IGetSeedPlantsStrategy : IGetStrategy<IPaginationOffset<GetSeedPlantResponse>>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération des plants.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération des plants.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération des plants.
    /// </summary>
    /// <param name="query">Requête de récupération des plants.</param>
    void Initialize(GetSeedPlantsQuery query);
}
