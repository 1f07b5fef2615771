/*
 * Describes a request for a page of farm labor records, scoped to a user, domain and contract
 * code, answered with an offset-paginated set of GetFarmLaborResponse items.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabors;

public sealed record GetFarmLaborsQuery : IQuery<IPaginationOffset<GetFarmLaborResponse>>, IObjectParameter, IHaveContractCode, IPaginationRequest
{
    /// <summary>
    /// Unlike the other properties, UserId has a setter, so it can be changed after the query is
    /// built.
    /// </summary>
    public required Guid UserId { get; set; }
    public required int DomainId { get; init; }
    public required string ContractCode { get; init; }
    /// <summary>
    /// When a caller omits them, the query asks for page 1 with 50 items and an empty sort.
    /// </summary>
    public int Page { get; init; } = 1;
    public int Limit { get; init; } = 50;
    public string Sort { get; init; } = string.Empty;
}
