using Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelays;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.Abstractions;

/// <summary>
/// Stratégie pour récupérer les délais d'incorporation.
/// </summary>
public interface IGetIncorporationDelaysStrategy : IGetStrategy<IReadOnlyList<GetIncorporationDelayResponse>>
{
    /// <summary>
    /// Id de contrat du compte métier pour la récupération des délais d'incorporation.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération des délais d'incorporation.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération des délais d'incorporation.
    /// </summary>
    /// <param name="query">Requête de récupération des délais d'incorporation.</param>
    void Initialize(GetIncorporationDelaysQuery query);
}
