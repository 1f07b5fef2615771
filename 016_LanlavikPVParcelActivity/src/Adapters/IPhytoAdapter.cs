using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Interface métier proposant des méthodes pour récupérer des entités phyto.
/// </summary>
public interface IPhytoAdapter
{
    /// <summary>
    /// Récupère les phytosanitaires à partir de leurs ids.
    /// </summary>
    /// <param name="ids">Les id des phytosanitaires à récupérer.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les phytosanitaires.</returns>
    Task<IReadOnlyCollection<Phyto>> GetPhytosAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère un phytosanitaire à partir de son id.
    /// </summary>
    /// <param name="phytoId">L'id du phytosanitaire.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Le phytosanitaire.</returns>
    ValueTask<Phyto> GetPhytoCachedAsync(Guid phytoId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère des phytosanitaires áprtir de leurs ids.
    /// </summary>
    /// <param name="phytoIds">Les id des phytosanitaires.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les phytosanitaires.</returns>
    Task<IReadOnlyCollection<Phyto>> GetPhytosCachedAsync(IReadOnlySet<Guid> phytoIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
