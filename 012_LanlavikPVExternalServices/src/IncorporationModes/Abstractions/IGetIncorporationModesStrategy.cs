using Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationModes;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.Abstractions;

/// <summary>
/// Stratégie pour récupérer les modes d'incorporation.
/// </summary>
public interface IGetIncorporationModesStrategy : IGetStrategy<IReadOnlyList<GetIncorporationModeResponse>>
{
    /// <summary>
    /// Id de contrat du compte métier pour la récupération des modes d'incorporation.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération des modes d'incorporation.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération des modes d'incorporation.
    /// </summary>
    /// <param name="query">Requête de récupération des modes d'incorporation.</param>
    void Initialize(GetIncorporationModesQuery query);
}
