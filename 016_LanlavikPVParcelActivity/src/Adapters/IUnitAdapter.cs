using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Interface métier proposant des méthodes pour récupérer des entités des unités de consommation.
/// </summary>
public interface IUnitAdapter
{
    /// <summary>
    /// Récupère une unité de consommation à partir de son id.
    /// </summary>
    /// <param name="unitId">L'id de l'unité de consommation de semence.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Unité de consommation de semence.</returns>
    Task<Unit> GetUnitAsync(Guid unitId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère des unités à partir de leurs ids.
    /// </summary>
    /// <param name="unitIds">Les id des unités de consommation à récupérer.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les unités de consommation.</returns>
    Task<IReadOnlyCollection<Unit>> GetUnitsAsync(IReadOnlySet<Guid> unitIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère une unité de consommation en cache à partir de son id.
    /// </summary>
    /// <param name="unitId">L'id de l'unité de consommation.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    ValueTask<Unit?> GetUnitCachedAsync(Guid unitId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère des unités de consommation en cache à partir de leurs ids.
    /// </summary>
    /// <param name="unitIds">Les id des unités de consommation à récupérer.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    Task<IReadOnlyCollection<Unit?>> GetUnitsCachedAsync(IReadOnlySet<Guid> unitIds, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
