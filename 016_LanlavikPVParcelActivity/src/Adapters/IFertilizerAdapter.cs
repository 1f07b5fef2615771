using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Interface métier proposant des méthodes pour récupérer des entités fertilisants.
/// </summary>
public interface IFertilizerAdapter
{
    /// <summary>
    /// Récupère les fertilisants à partir de leurs ids.
    /// </summary>
    /// <param name="ids">Les ids des fertilisants à récupérer.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les fertilisants.</returns>
    Task<IReadOnlyCollection<Fertilizer>> GetFertilizersAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère un fertilisant à partir de son id.
    /// </summary>
    /// <param name="fertilizerId">Les id du fertilisant.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Le fertilisant.</returns>
    ValueTask<Fertilizer> GetFertilizerCachedAsync(Guid fertilizerId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère des fertilisants áprtir de leurs ids.
    /// </summary>
    /// <param name="fertilizerIds">Les id des fertilisants.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les fertilisants.</returns>
    Task<IEnumerable<Fertilizer>> GetFertilizersCachedAsync(IEnumerable<Guid> fertilizerIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
