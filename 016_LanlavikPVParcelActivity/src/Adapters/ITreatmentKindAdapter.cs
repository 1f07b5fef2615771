using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Interface métier proposant des méthodes pour récupérer des entités types de traitements.
/// </summary>
public interface ITreatmentKindAdapter
{
    /// <summary>
    /// Récupère un type de traitement à partir de son id.
    /// </summary>
    /// <param name="treatmentKindId">L'id du type de traitement.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Le type de traitement.</returns>
    Task<TreatmentKind> GetTreatmentKindAsync(Guid treatmentKindId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère les types de traitements à partir de leurs ids.
    /// </summary>
    /// <param name="treatmentKindIds">Les id des types de traitements à récupérer.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les types de traitements.</returns>
    Task<IReadOnlyCollection<TreatmentKind>> GetTreatmentKindsAsync(IReadOnlySet<Guid> treatmentKindIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère un type de traitement en cache à partir de son id.
    /// </summary>
    /// <param name="treatmentKindId">L'id du type de traitement.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Le type de traitement.</returns>
    ValueTask<TreatmentKind> GetTreatmentKindCachedAsync(Guid treatmentKindId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Récupère des types de traitements en cache à partir de leurs ids.
    /// </summary>
    /// <param name="treatmentKindIds">Les id des types de traitements à récupérer.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cacheExpiration">Gestion du cache.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération.</param>
    /// <returns>Les types de traitements.</returns>
    Task<IReadOnlyCollection<TreatmentKind>> GetTreatmentKindsCachedAsync(IReadOnlySet<Guid> treatmentKindIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default);
}
