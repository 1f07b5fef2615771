using Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationModes;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.Abstractions;

/// <summary>
/// Adapter interne des modes d'incorporation.
/// </summary>
public interface IInternalIncorporationModesAdapter
{
    /// <summary>
    /// Récupère les modes d'incorporation.
    /// </summary>
    /// <param name="filter">Filtre appliqué à la recherche des modes d'incorporation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Modes d'incorporation.</returns>
    Task<Result<IReadOnlyList<GetIncorporationModeResponse>>> GetIncorporationModesAsync(GetIncorporationModesFilters filter, CancellationToken cancellationToken);

    /// <summary>
    /// Récupère un mode d'incorporation par son identifiant.
    /// </summary>
    /// <param name="id">Identifiant unique du mode d'incorporation.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Mode d'incorporation.</returns>
    Task<Result<GetIncorporationModeResponse>> GetIncorporationModeByIdAsync(Guid id, CancellationToken cancellationToken);
}
