/*
 * Contract for fetching one page of external third responses that match an internal filter,
 * wrapped in a Result.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ExternalThirds;

public interface IInternalExternalThirdsAdapter
{
    /// <summary>
    /// The token defaults to none.
    /// </summary>
    Task<Result<IPaginationOffset<GetExternalThirdResponse>>> GetExternalThirdsAsync(
        GetInternalExternalThirdsFilter filter, 
        CancellationToken cancellationToken = default);
}
