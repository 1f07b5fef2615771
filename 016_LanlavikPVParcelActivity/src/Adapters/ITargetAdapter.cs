using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Interface métier proposant des méthodes pour récupérer des entités cibles.
/// </summary>
public interface ITargetAdapter
{
    /// <summary>
    /// Récupère une cible à partir de son id.
    /// </summary>
    /// <param name="targetId">L'id de la cible à récupérer.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>La cible.</returns>
    Task<Target> GetTargetsAsync(Guid targetId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère une cible à partir de son id.
    /// </summary>
    /// <param name="targetId">L'id de la cible.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>La cible.</returns>
    ValueTask<Target> GetTargetCachedAsync(Guid targetId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère des cibles áprtir de leurs ids.
    /// </summary>
    /// <param name="targetIds">Les ids des targets.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les cibles.</returns>
    Task<IReadOnlyCollection<Target>> GetTargetsCachedAsync(IReadOnlySet<Guid> targetIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
