using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Fertilizing.GetFertiPlotsDecisionToolData;

/// <summary>
/// Interface de gestion de la requête des données d'aide à la décision de l'outil de fertilisation par placettes.
/// </summary>
public interface IGetFertiPlotsDecisionToolDataQueryHandler
{
    /// <summary>
    /// Gère la requête de récupération des données d'aide à la décision de l'outil de fertilisation par placettes.
    /// </summary>
    /// <param name="query">Objet de requête de récupération données d'aide à la décision de l'outil de fertilisation par placettes.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> Les données d'aide à la décision de l'outil de fertilisation par placettes.</returns>
    Task<Result<IPaginationOffset<GetFertiPlotsDecisionToolDataResponse>>> Handle(GetFertiPlotsDecisionToolDataQuery query, CancellationToken cancellationToken);
}
