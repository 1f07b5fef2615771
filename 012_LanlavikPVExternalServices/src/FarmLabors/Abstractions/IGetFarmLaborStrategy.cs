using Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabor;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.FarmLabors.Abstractions;

/// <summary>
/// Stratégie pour récupérer un salarié.
/// </summary>
public interface IGetFarmLaborStrategy : IGetStrategy<GetFarmLaborResponse>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération du salarié.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération du salarié.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération du salarié.
    /// </summary>
    /// <param name="query">Requête de récupération d'un salarié.</param>
    void Initialize(GetFarmLaborQuery query);
}
