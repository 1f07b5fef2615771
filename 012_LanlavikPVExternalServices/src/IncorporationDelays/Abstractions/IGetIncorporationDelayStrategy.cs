using Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelay;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.Abstractions;

/// <summary>
/// Stratégie pour récupérer un délais d'incorporation.
/// </summary>
public interface IGetIncorporationDelayStrategy : IGetStrategy<GetIncorporationDelayResponse>
{
    /// <summary>
    /// Id de contrat du compte métier pour la récupération du délais d'incorporation.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération du délai d'incorporation.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération de délai d'incorporation.
    /// </summary>
    /// <param name="query">Requête de récupération de délai d'incorporation.</param>
    void Initialize(GetIncorporationDelayQuery query);
}
