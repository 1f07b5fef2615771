using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;

/// <summary>
/// Loads other supplies and builds the matching activities for the fields of an intervention.
/// </summary>
public interface IActivityOtherSupplyService
{
    /// <summary>
    /// Récupère les autres fournitures.
    /// </summary>
    /// <param name="otherSupplyIds">Les id des travaux complémentaires.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les autres fournitures.</returns>
    Task<IReadOnlyDictionary<Guid, OtherSupply>> GetOtherSuppliesAsync(IReadOnlySet<Guid> otherSupplyIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les autres associées à une intervention et à son approvisionnement en les triant intelligement.
    /// </summary>
    /// <param name="actionSupports">Les parcelles d'une intervention.</param>
    /// <param name="actionSupplies">Les suivis d'une intervention.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les activités de travaux complémentaires liées aux suivis.</returns>
    Task<IReadOnlyCollection<OtherSupplyActivity>> ToActivityOtherSuppliesAsync(IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies, Guid userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Récupère les autres associées à une intervention et à son approvisionnement en les triant intelligement.
    /// </summary>
    /// <param name="actionSupports">Les parcelles d'une intervention.</param>
    /// <param name="otherSupplyIds">Les id des autres.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les activités de travaux complémentaires liées aux suivis.</returns>
    Task<IReadOnlyCollection<OtherSupplyActivity>> ToActivityOtherSuppliesAsync(IEnumerable<ActionSupportDTO> actionSupports, IReadOnlySet<Guid> otherSupplyIds, Guid userId, CancellationToken cancellationToken = default);

}
