using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Crops.GetCrop;

/// <summary>
/// Interface de gestion de la requête d'un objet de culture.
/// </summary>
public interface IGetCropQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération de l'objet de culture.
    /// </summary>
    /// <param name="query">Objet de requête de récupération d'un objet de culture.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Un objet de culture.</returns>
    Task<Result<GetCropResponse>> Handle(GetCropQuery query, CancellationToken cancellationToken);
}
