using Lanlavik.PV.ExternalServices.Business.Varieties.GetVarieties;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.Abstractions;

/// <summary>
/// Operations on the Varieties.
/// </summary>
public interface IInternalVarietiesAdapter
{
    /// <summary>
    /// Retrieves a list of Variety entities based on the specified filter criteria.
    /// </summary>
    /// <param name="filter">The filter criteria for searching and paginating the Variety list.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing the list of Variety entities that match the specified filter criteria.</returns>
    Task<Result<IPaginationOffset<Variety>>> GetVarietiesAsync(VarietiesFilters filter, CancellationToken cancellationToken);

    /// <summary>
    /// Gets a variety asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <Param name="id">The variety id.</Param>
    /// <returns>The variety.</returns>
    Task<Result<Variety>> GetVarietyAsync(Guid id, CancellationToken cancellationToken);
}
