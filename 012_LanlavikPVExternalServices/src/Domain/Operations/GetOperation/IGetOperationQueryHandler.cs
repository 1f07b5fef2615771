using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.GetOperation;

/// <summary>
/// Interface de gestion de la requête d'une opération.
/// </summary>
public interface IGetOperationQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération de l'opération.
    /// </summary>
    /// <param name="query">Objet de requête de récupération des opérations.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Une opération.</returns>
    Task<Result<GetOperationResponse>> Handle(GetOperationQuery query, CancellationToken cancellationToken);
}
