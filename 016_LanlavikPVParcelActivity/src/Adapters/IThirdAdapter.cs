using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Reads the kind codes of a third, either directly or through a per-user cache.
/// </summary>
public interface IThirdAdapter
{
    /// <summary>
    /// Récupère les noms de kinds d'un user en fonction de l'id identifier fournit.
    /// </summary>
    /// <param name="thirdId">Identifiant du tiers.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    Task<Result<IReadOnlyList<int>>> GetThirdKindsAsync(Guid thirdId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les noms de kinds d'un user en fonction de l'id identifier fournit, récupère depuis le cache si le tiers existe déjà.
    /// </summary>
    /// <param name="thirdId">Identifiant du tiers.</param>
    /// <param name="userId">Identifiant de l'utilisateur.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    ValueTask<IReadOnlyList<int>> GetThirdKindsCachedAsync(Guid thirdId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
