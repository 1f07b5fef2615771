using Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabors;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.FarmLabors.Abstractions;

/// <summary>
/// Stratégie pour récupérer les salariés.
/// </summary>
public interface IGetFarmLaborsStrategy : IGetStrategy<IPaginationOffset<GetFarmLaborResponse>>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération des salariés.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération des salariés.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération des salariés.
    /// </summary>
    /// <param name="query">Requête de récupération des salariés.</param>
    void Initialize(GetFarmLaborsQuery query);
}
