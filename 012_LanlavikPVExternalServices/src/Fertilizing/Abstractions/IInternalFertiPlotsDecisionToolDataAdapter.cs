using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Fertilizing.Abstractions;

/// <summary>
/// Adapter interne des données d'aide à la décision de l'outil de fertilisation par placettes.
/// </summary>
public interface IInternalFertiPlotsDecisionToolDataAdapter
{
    /// <summary>
    /// Récupère les données d'aide à la décision de l'outil de fertilisation par placettes selon un filtre.
    /// </summary>
    /// <param name="filter">Filtre appliqué à la recherche.</param>
    /// <param name="cancellationToken">Annulation de la tâche.</param>
    /// <returns><see cref="Result{T}"/> données d'aide à la décision de l'outil de fertilisation par placettes récupérés.</returns>
    Task<Result<IPaginationOffset<GetFertiPlotsDecisionToolDataResponse>>> GetFertiPlotsDecisionToolDataAsync(FertiPlotsDecisionToolDataFilters filter, CancellationToken cancellationToken);
}
