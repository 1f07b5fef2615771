using Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationMode;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.Abstractions;

/// <summary>
/// Stratégie pour récupérer un mode d'incorporation.
/// </summary>
public interface IGetIncorporationModeStrategy : IGetStrategy<GetIncorporationModeResponse>
{
    /// <summary>
    /// Id de contrat du compte métier pour la récupération du mode d'incorporation.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération du mode d'incorporation.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération de mode d'incorporation.
    /// </summary>
    /// <param name="query">Requête de récupération de mode d'incorporation.</param>
    void Initialize(GetIncorporationModeQuery query);
}
