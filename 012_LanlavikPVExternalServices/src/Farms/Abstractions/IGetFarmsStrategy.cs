using Lanlavik.PV.ExternalServices.Farms.GetFarms;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Farms.Abstractions;

/// <summary>
/// Stratégie pour récupérer les sièges d'exploitation.
/// </summary>
public interface IGetFarmsStrategy: IGetStrategy<IPaginationOffset<GetFarmResponse>>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération des sièges d'exploitation.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération des sièges d'exploitation.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération des sièges d'exploitation.
    /// </summary>
    /// <param name="query">Requête de récupération des sièges d'exploitation.</param>
    void Initialize(GetFarmsQuery query);
}
