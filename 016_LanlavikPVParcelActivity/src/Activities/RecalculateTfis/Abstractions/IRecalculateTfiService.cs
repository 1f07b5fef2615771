using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfis.Domain;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfis.Abstractions;

/// <summary>
/// Recalculates treatment frequency indicators for the fields selected by a filter.
/// </summary>
public interface IRecalculateTfiService
{
    /// <summary>
    /// Recalcule les TFI pour les parcelles d'un exploitant sur la période spécifiée.
    /// </summary>
    /// <param name="filter">Filtre de recalcul des TFI.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    Task<Result> RecalculateTfiDataAsync(RecalculateTfiFilter filter, CancellationToken cancellationToken = default);

}
