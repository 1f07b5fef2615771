using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Reads seeds and plants, either directly or through a per-user cache.
/// </summary>
public interface ISeedPlantAdapter
{
    /// <summary>
    /// Récupère des semences plants à partir de leurs ids.
    /// </summary>
    /// <param name="ids">Les id des semences plants à récupérer.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les semences plants.</returns>
    Task<IReadOnlyCollection<SeedPlant>> GetSeedsPlantsAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère une semence plant à partir de son id.
    /// </summary>
    /// <param name="seedPlantId">L'id de la semence plant.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>La semence plant.</returns>
    ValueTask<SeedPlant> GetSeedPlantCachedAsync(Guid seedPlantId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère des semences plants áprtir de leurs ids.
    /// </summary>
    /// <param name="seedPlantIds">Les id des semences plants.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les semences plants.</returns>
    Task<IReadOnlyCollection<SeedPlant>> GetSeedsPlantsCachedAsync(IReadOnlySet<Guid> seedPlantIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
