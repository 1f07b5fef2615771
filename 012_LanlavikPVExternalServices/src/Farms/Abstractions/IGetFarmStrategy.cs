using Lanlavik.PV.ExternalServices.Farms.GetFarm;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Farms.Abstractions;

/// <summary>
/// Stratégie pour récupérer un siège d'exploitation.
/// </summary>
public interface IGetFarmStrategy: IStrategy<GetFarmResponse>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération du siège d'exploitation.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération du siège d'exploitation.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération du siège d'exploitation.
    /// </summary>
    /// <param name="query">Requête de récupération du siège d'exploitation.</param>
    void Initialize(GetFarmQuery query);
}
