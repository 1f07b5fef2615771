using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.GetOperations;

/// <summary>
/// Interface de gestion de la requête des opérations.
/// </summary>
public interface IGetOperationsQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération des opérations.
    /// </summary>
    /// <param name="query">Objet de requête de récupération des opérations.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Les opérations.</returns>
    Task<Result<List<GetOperationResponse>>> Handle(GetOperationsQuery query, CancellationToken cancellationToken);
}
