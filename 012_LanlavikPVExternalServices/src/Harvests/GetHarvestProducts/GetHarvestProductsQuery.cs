/*
 * Requests a page of harvest products for a domain and contract, answered with an offset-paginated
 * list, and exposes paging and sort through its interfaces.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Harvests.GetHarvestProducts;

public sealed record GetHarvestProductsQuery : IQuery<IPaginationOffset<GetHarvestProductResponse>>, IPaginationRequest, ISortRequest, IObjectParameter, IHaveContractCode
{
    public required int DomainId { get; init; }

    public required Guid AuthenticatedUserId { get; init; }

    public required string ContractCode { get; init; }

    /// <summary>
    /// When omitted, paging starts at page 1 with up to 50 items.
    /// </summary>
    public int Page { get; init; } = 1;

    public int Limit { get; init; } = 50;

    /// <summary>
    /// An empty string means no sort order was given.
    /// </summary>
    public string Sort { get; init; } = string.Empty;
}
