using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;

/// <summary>
/// Loads seeds and plants, builds their activities and resolves their batch numbers.
/// </summary>
public interface IActivitySeedPlantService
{
    /// <summary>
    /// Récupère les semences plant associées à une intervention et à son approvisionnement en les triant intelligement.
    /// </summary>
    /// <param name="actionSupports">Les parcelles d'une intervention.</param>
    /// <param name="actionSupplies">Les approvisionnements d'une intervention.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les activités de semences plants liées aux parcelles.</returns>
    Task<IReadOnlyCollection<SeedPlantActivity>> ToActivitySeedsPlantsAsync(IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies, Guid userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les semences plant associées à une intervention et à son approvisionnement en les triant intelligement.
    /// </summary>
    /// <param name="actionSupports">Les parcelles d'une intervention.</param>
    /// <param name="actionSupplies">Les approvisionnements d'une intervention.</param>
    /// <param name="seedPlantIds">Les id de semences plant.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les activités de semences plants liées aux parcelles.</returns>
    Task<IReadOnlyCollection<SeedPlantActivity>> ToActivitySeedsPlantsAsync(IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies, IReadOnlySet<Guid> seedPlantIds, Guid userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les semences plants.
    /// </summary>
    /// <param name="seedPlantIds">Les id des semences plants.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les semences plants.</returns>
    Task<IReadOnlyDictionary<Guid, SeedPlant>> GetSeedsPlantsAsync(IReadOnlySet<Guid> seedPlantIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les numéros de lot associés aux semences plants et à la ferme.
    /// </summary>
    /// <param name="seedPlantActivities">Les activités de semences plants.</param>
    /// <param name="farmGroupId">L'id du groupe de la ferme courant.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>Les numéros de lot.</returns>
    Task<IReadOnlyCollection<BatchNumber>> GetBatchNumbersFromSeedsPlantsAsync(IEnumerable<SeedPlantActivity> seedPlantActivities, Guid farmGroupId, CancellationToken cancellationToken = default);
}
