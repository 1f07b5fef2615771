using Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupply;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.Abstractions;

/// <summary>
/// Stratégie pour récupérer une matière hors récolte.
/// </summary>
public interface IGetOtherSupplyStrategy : IStrategy<GetOtherSupplyResponse>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération de la matière hors récolte.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération de la matière hors récolte.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération de la matière hors récolte.
    /// </summary>
    /// <param name="query">Requête de récupération de la matière hors récolte.</param>
    void Initialize(GetOtherSupplyQuery query);
}
