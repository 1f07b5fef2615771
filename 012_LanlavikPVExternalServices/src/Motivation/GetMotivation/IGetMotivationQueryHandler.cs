using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Motivation.GetMotivation;

/// <summary>
/// Interface de gestion de la requête d'une motivation.
/// </summary>
public interface IGetMotivationQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération de la motivation.
    /// </summary>
    /// <param name="query">Objet de requête de récupération des motivations.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Une motivation.</returns>
    Task<Result<GetMotivationResponse>> Handle(GetMotivationQuery query, CancellationToken cancellationToken);
}
