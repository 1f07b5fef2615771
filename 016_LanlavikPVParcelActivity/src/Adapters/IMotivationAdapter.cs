using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Interface métier proposant des méthodes pour récupérer des entités motivations.
/// </summary>
public interface IMotivationAdapter
{
    /// <summary>
    /// Récupère une motivation à partir de son id.
    /// </summary>
    /// <param name="motivationId">L'id de la motivation.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>La motivation.</returns>
    Task<Motivation> GetMotivationAsync(Guid motivationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère une motivation à partir de son id.
    /// </summary>
    /// <param name="motivationId">L'id de la motivation.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>La motivation.</returns>
    ValueTask<Motivation> GetMotivationCachedAsync(Guid motivationId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
