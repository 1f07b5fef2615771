using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Motivation.GetMotivations;

/// <summary>
/// Interface de gestion de la requête des motivations.
/// </summary>
public interface IGetMotivationsQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération des motivations.
    /// </summary>
    /// <param name="query">Objet de requête de récupération des motivations.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Les motivations.</returns>
    Task<Result<List<GetMotivationResponse>>> Handle(GetMotivationsQuery query, CancellationToken cancellationToken);
}
