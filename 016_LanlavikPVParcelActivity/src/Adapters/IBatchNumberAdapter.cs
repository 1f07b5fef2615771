using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Reads batch numbers, either directly or through a per-user cache.
/// </summary>
public interface IBatchNumberAdapter
{
    /// <summary>
    /// Récupère la liste des numéros de lots associés à une semence plant ou petit matériel.
    /// </summary>
    /// <param name="batchNumbers">Les numéros de lots à filtrer.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler la tâche.</param>
    Task<IReadOnlyList<BatchNumber>> GetBatchNumberIdsAsync(IEnumerable<BatchNumber> batchNumbers, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère le numéro de lot associé à un petit matériel ou semence plant.
    /// </summary>
    /// <param name="batchNumberId">L'id du numéro de lot.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler la tâche.</param>
    Task<BatchNumber> GetBatchNumberAsync(Guid batchNumberId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère le numéro de lot associé à un petit matériel ou semence plant.
    /// </summary>
    /// <param name="batchNumberId">L'id du numéro de lot.</param>
    /// <param name="userId">L'id de l'utilisateur pour le cache.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler la tâche.</param>
    ValueTask<BatchNumber> GetBatchNumberCachedAsync(Guid batchNumberId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère la liste des numéros de lots associés à une semence plant ou petit matériel.
    /// </summary>
    /// <param name="batchNumberIds">Les ids des numéros de lot.</param>
    /// <param name="userId">L'id de l'utilisateur pour le cache.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler la tâche.</param>
    Task<IReadOnlyCollection<BatchNumber>> GetBatchNumbersCachedAsync(IReadOnlySet<Guid> batchNumberIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
