using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;

namespace Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;

/// <summary>
/// Gathers supply ids by category so each category can be loaded by its own service.
/// </summary>
public interface IActivitySupplyService
{
    /// <summary>
    /// Récupère les id des approvisionnements dans un dictionnaire par catégorie.
    /// </summary>
    /// <param name="actionSupports">Les parcelles.</param>
    /// <param name="actionSupplies">Les approvisionnements.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les id des approvisionnements.</returns>
    Task<IReadOnlyDictionary<SupplyCategories, HashSet<Guid>>> GetSupplyIdsGroupedByCategoryIdAsync(IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les unités de consommation.
    /// </summary>
    /// <param name="unitIds">Les ids des unités de consommation.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les unités de consommation.</returns>
    Task<IReadOnlyDictionary<Guid, SupplyActivityUnit>> GetSupplyActivityUnitsAsync(IReadOnlySet<Guid> unitIds, CancellationToken cancellationToken = default);
}
