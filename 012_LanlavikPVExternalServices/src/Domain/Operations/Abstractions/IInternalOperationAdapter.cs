using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.Abstractions;

/// <summary>
/// Adapter interne des opérations.
/// </summary>
public interface IInternalOperationAdapter
{
    /// <summary>
    /// Récupère l'ensemble des opérations.
    /// </summary>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Opérations.</returns>
    Task<Result<List<GetOperationResponse>>> GetOperationsAsync(
        CancellationToken cancellationToken);

    /// <summary>
    /// Récupère une opération par son identifiant.
    /// </summary>
    /// <param name="operationId">Identifiant unique de l'opération.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Opération.</returns>
    Task<Result<GetOperationResponse>> GetOperationAsync(Guid operationId, CancellationToken cancellationToken);
}
