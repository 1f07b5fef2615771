using Lanlavik.PV.ExternalServices.Fertilizing.GetFertiPlotsDecisionToolData;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Fertilizing.Abstractions;

/// <summary>
/// Stratégie pour récupérer les données d'aide à la décision de l'outil de fertilisation par placettes.
/// </summary>
public interface IGetFertiPlotsDecisionToolDataStrategy : IGetStrategy<IPaginationOffset<GetFertiPlotsDecisionToolDataResponse>>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération des données d'aide à la décision de l'outil de fertilisation par placettes.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération des données d'aide à la décision de l'outil de fertilisation par placettes.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération des données d'aide à la décision de l'outil de fertilisation par placettes.
    /// </summary>
    /// <param name="query">Requête de récupération données d'aide à la décision de l'outil de fertilisation par placettes.</param>
    void Initialize(GetFertiPlotsDecisionToolDataQuery query);
}
