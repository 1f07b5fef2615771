/*
 * Parameters for a fertilizer list request: the authenticated user, domain and contract code are
 * required. It uses the same paging defaults as FertilizersFilters, which are page 1, limit 50 and
 * an empty sort.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Domain.Fertilizers.GetFertilizers;

public sealed record GetFertilizersQuery : IObjectParameter, IHaveContractCode
{
	public required Guid AuthenticatedUserId { get; init; }
	public string FromDateTime { get; init; }

	public required int DomainId { get; init; }

	public required string ContractCode { get; init; }

	public int Page { get; init; }
	public int Limit { get; init; }
	public string Sort { get; init; }

	public GetFertilizersQuery()
	{
		Page = 1;
		Limit = 50;
		Sort = string.Empty;
	}
}
