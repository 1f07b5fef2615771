using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipments.Abstractions;

/// <summary>
/// Stratégie pour récupérer une liste de matériel.
/// </summary>
public interface IGetEquipmentsQueryStrategy : IGetStrategy<IPaginationOffset<GetEquipmentResponse>>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupéation.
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
    void Initialize(GetEquipmentsQuery query);
}
