using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;

/// <summary>
/// Loads crop protection products and builds treatment activities for the fields of an
/// intervention.
/// </summary>
public interface IActivityPhytoService
{
    /// <summary>
    /// Récupère les phytosanitaires.
    /// </summary>
    /// <param name="phytoIds">Les id des phytosanitaires.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les phytosanitaires.</returns>
    Task<IReadOnlyDictionary<Guid, Phyto>> GetPhytosAsync(IReadOnlySet<Guid> phytoIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les phytosanitaires associées à une intervention et à son approvisionnement en les triant intelligement.
    /// </summary>
    /// <param name="actionSupports">Les parcelles d'une intervention.</param>
    /// <param name="actionSupplies">Les suivis d'une intervention.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler la tâche de façon asynchrone.</param>
    /// <returns>Les activités de traitement liées aux suivis.</returns>
    Task<IReadOnlyCollection<PhytoActivity>> ToActivityPhytosAsync(IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies, Guid userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Récupère les phytosanitaires associées à une intervention et à son approvisionnement en les triant intelligement.
    /// </summary>
    /// <param name="actionSupports">Les parcelles d'une intervention.</param>
    /// <param name="actionSupplies">Les suivis d'une intervention.</param>
    /// <param name="phytoIds">Les id de phytos.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler la tâche de façon asynchrone.</param>
    /// <returns>Les activités de traitement liées aux suivis.</returns>
    Task<IReadOnlyCollection<PhytoActivity>> ToActivityPhytosAsync(IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies, IReadOnlySet<Guid> phytoIds, Guid userId, CancellationToken cancellationToken = default);
}
