using Lanlavik.PV.ExternalServices.Domain.Fertilizers.GetFertilizers;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Domain.Fertilizers.Abstractions;

/// <summary>
/// Stratégie pour récupérer les engrais.
/// </summary>
public interface IGetFertilizersStrategy : IGetStrategy<IPaginationOffset<GetFertilizerResponse>>
{
    /// <summary>
    /// Id de contrat du compte technique pour la récupération des engrais.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Concept de l'objet à récupérer.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Définit l'action à réaliser par la stratégie de récupération des engrais.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialise la stratégie de récupération des engrais.
    /// </summary>
    /// <param name="query">Requête de récupération des engrais.</param>
    void Initialize(GetFertilizersQuery query);
}
