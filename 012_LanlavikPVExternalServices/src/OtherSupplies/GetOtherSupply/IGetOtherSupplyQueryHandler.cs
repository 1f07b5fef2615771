using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupply;

/// <summary>
/// Interface de gestion de la requête d'une matière hors récolte.
/// </summary>
public interface IGetOtherSupplyQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération de la matière hors récolte.
    /// </summary>
    /// <param name="query">Objet de requête de récupération de la matière hors récolte.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> matière hors récolte.</returns>
    Task<Result<GetOtherSupplyResponse>> Handle(GetOtherSupplyQuery query, CancellationToken cancellationToken);
}
