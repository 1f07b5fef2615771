using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipment.Abstractions;

/// <summary>
/// Stratégie pour récupérer un matériel.
/// </summary>
public interface IGetEquipmentQueryStrategy : IStrategy<GetEquipmentResponse>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération du matériel.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la requête.
    /// </summary>
    void Initialize(GetEquipmentQuery query);
}
