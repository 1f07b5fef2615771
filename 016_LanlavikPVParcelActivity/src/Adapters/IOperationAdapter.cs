using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Interface métier proposant des méthodes pour récupérer des entités opérations.
/// </summary>
public interface IOperationAdapter
{
    /// <summary>
    /// Récupère une opération à partir de son id.
    /// </summary>
    /// <param name="operationId">L'id de l'opération.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>L'opération.</returns>
    Task<Operation> GetOperationAsync(Guid operationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère une operation à partir de son id.
    /// </summary>
    /// <param name="operationId">L'id de l'opération.</param>
    /// <param name="userId">L'id de l'utilisateur pour le cache.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>L'opération.</returns>
    ValueTask<Operation> GetOperationCachedAsync(Guid operationId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
