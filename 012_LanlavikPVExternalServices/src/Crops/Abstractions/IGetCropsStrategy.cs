using Lanlavik.PV.ExternalServices.Crops.GetCrops;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Crops.Abstractions;

/// <summary>
/// Stratégie pour récupérer les objets de cultures.
/// </summary>
public interface IGetCropsStrategy: IGetStrategy<IPaginationOffset<GetCropResponse>>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupéation des objets de culture.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération des objets de culture.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie.
    /// </summary>
    /// <param name="query">Requête de récupération.</param>
    void Initialize(GetCropsQuery query);
}
