using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Business.Phytos.Abstractions;

/// <summary>
/// Operations on the Phytos.
/// </summary>
public interface IInternalPhytosAdapter
{
    /// <summary>
    /// Retrieves a list of Phyto entities based on the specified filter criteria.
    /// </summary>
    /// <param name="filter">The filter criteria for searching and paginating the Phyto list.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing the list of Phyto entities that match the specified filter criteria.</returns>
    Task<Result<IPaginationOffset<GetPhytoResponse>>> GetPhytosAsync(PhytosFilter filter, CancellationToken cancellationToken);
}
