using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;

/// <summary>
/// Loads fertilisers and builds fertilisation activities for the fields of an intervention.
/// </summary>
public interface IActivityFertilizerService
{
    /// <summary>
    /// Récupère les fertilisants.
    /// </summary>
    /// <param name="fertilizerIds">Les id des fertilisants.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les fertilisants.</returns>
    Task<IReadOnlyDictionary<Guid, Fertilizer>> GetFertilizersAsync(IReadOnlySet<Guid> fertilizerIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les fertilisants associés à une intervention et à son approvisionnement en les triant intelligement.
    /// </summary>
    /// <param name="actionSupports">Les parcelles d'une intervention.</param>
    /// <param name="actionSupplies">Les fertilisants d'une intervention.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les activités de fertilisation liées aux parcelles.</returns>
    Task<IReadOnlyCollection<FertiActivity>> ToActivityFertilizersAsync(IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies, Guid userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Récupère les fertilisants associésseul à une intervention et à son approvisionnement seul en les triant intelligement.
    /// </summary>
    /// <param name="actionSupports">Les parcelles d'une intervention.</param>
    /// <param name="fertilizerIds">Les id de fertilisants.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les activités de fertilisation liées aux parcelles.</returns>
    Task<IReadOnlyCollection<FertiActivity>> ToActivityFertilizersAsync(IEnumerable<ActionSupportDTO> actionSupports, IReadOnlySet<Guid> fertilizerIds, Guid userId, CancellationToken cancellationToken = default);
}
