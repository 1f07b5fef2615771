namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Interface métier proposant des méthodes pour récupérer des traductions.
/// </summary>
public interface ITranslationAdapter
{
    /// <summary>
    /// Récupère la traduction d'une ressource.
    /// </summary>
    /// <param name="resourceId">L'id de la ressource.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    Task<string> GetTranslationAsync(string resourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère la traduction d'une ressource.
    /// </summary>
    /// <param name="resourceId">L'id de la ressource.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    ValueTask<string> GetTranslationCachedAsync(string resourceId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les traductions des ressources.
    /// </summary>
    /// <param name="resourceIds">Les id de ressource.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    Task<IReadOnlyDictionary<string, string>> GetTranslationsAsync(IReadOnlySet<string> resourceIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les traductions des ressources.
    /// </summary>
    /// <param name="resourceIds">Les id de ressource.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    Task<IReadOnlyDictionary<string, string>> GetTranslationsCachedAsync(IReadOnlySet<string> resourceIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
