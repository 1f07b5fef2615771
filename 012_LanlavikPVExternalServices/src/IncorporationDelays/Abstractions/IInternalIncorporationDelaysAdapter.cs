using Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelays;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.Abstractions;

/// <summary>
/// Adapter interne des délais d'incorporation.
/// </summary>
public interface IInternalIncorporationDelaysAdapter
{
    /// <summary>
    /// Récupère les délais d'incorporation.
    /// </summary>
    /// <param name="filter">Filtre appliqué à la recherche des délais d'incorporation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Délais d'incorporation.</returns>
    Task<Result<IReadOnlyList<GetIncorporationDelayResponse>>> GetIncorporationDelaysAsync(GetIncorporationDelaysFilters filter, CancellationToken cancellationToken);

    /// <summary>
    /// Récupère un délai d'incorporation par son identifiant.
    /// </summary>
    /// <param name="id">Identifiant unique du délai d'incorporation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Délai d'incorporation.</returns>
    Task<Result<GetIncorporationDelayResponse>> GetIncorporationDelayByIdAsync(Guid id, CancellationToken cancellationToken);
}
