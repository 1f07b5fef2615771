namespace Lanlavik.PV.ExternalServices.Business.Phytos.GetPhytos;

/// <summary>
/// The Handler for a GetAllPhytosQuery.
/// </summary>
public interface IGetPhytosQueryHandler
{
    /// <summary>
    /// Handles a GetAllPhytosQuery.
    /// </summary>
    /// <param name="query">The query to handle.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>
    /// The result of the query.
    /// </returns>
    Task<Result<IPaginationOffset<GetPhytoResponse>>> Handle(GetPhytosQuery query, CancellationToken cancellationToken);
}
