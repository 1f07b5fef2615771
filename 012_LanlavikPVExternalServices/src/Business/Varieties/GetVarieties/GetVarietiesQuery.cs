using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.GetVarieties;

/// <summary>
/// This class is used to represent the query parameters received through
/// the endpoint and to be processed in the handler.
/// </summary>
public sealed record GetVarietiesQuery : IQuery<IPaginationOffset<Variety>>, IPaginationRequest, ISortRequest, IHaveContractCode, IObjectParameter
{
    public required Guid AuthenticatedUserId { get; init; }
    public required int DomainId { get; init; }
    public required string ContractCode { get; init; }
    /// <summary>
    /// Page, Limit and Sort are optional and fall back to page 1, 50 items and an empty string; no
    /// range check is applied here.
    /// </summary>
    public int Page { get; init; } = 1;
    public int Limit { get; init; } = 50;
    public string Sort { get; init; } = string.Empty;
}
