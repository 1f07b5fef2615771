using Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupplies;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.Abstractions;

/// <summary>
/// Stratégie pour récupérer les matières hors récoltes.
/// </summary>
public interface IGetOtherSuppliesStrategy: IGetStrategy<IPaginationOffset<GetOtherSupplyResponse>>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération des matières hors récoltes.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération des matières hors récoltes.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération des matières hors récoltes.
    /// </summary>
    /// <param name="query">Requête de récupération des matières hors récoltes.</param>
    void Initialize(GetOtherSuppliesQuery query);
}
