using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Motivation.Abstractions;

/// <summary>
/// Adapter interne de motivations.
/// </summary>
public interface IInternalMotivationAdapter
{
    /// <summary>
    /// Récupère l'ensemble des motivations.
    /// </summary>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Motivations.</returns>
    Task<Result<List<GetMotivationResponse>>> GetMotivationsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Récupère une motivation par son identifiant.
    /// </summary>
    /// <param name="motivationId">Identifiant unique de la motivation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Motivation.</returns>
    Task<Result<GetMotivationResponse>> GetMotivationAsync(Guid motivationId, CancellationToken cancellationToken);
}
