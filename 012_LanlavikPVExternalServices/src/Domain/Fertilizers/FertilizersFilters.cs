/*
 * Filter, paging and sort settings for fertilizer lists. When callers set nothing, the constructor
 * defaults them to page 1, 50 items per page and an empty sort string.
 */
using Lanlavik.PV.Shared.Enums;


using Lanlavik.PV.Shared.Requests;



namespace Lanlavik.PV.ExternalServices.Domain.Fertilizers;

public record FertilizersFilters : IPaginationRequest, ISortRequest
{
	public string FromDateTime { get; init; }
	public int Page { get; init; }
	public int Limit { get; init; }
	public string Sort { get; init; }

	public IEnumerable<Guid> FarmGroupIds { get; init; }
	public LoadingLevel DomainAttachmentLevel { get; init; }
	/// <summary>
	/// Unlike the other members, it has a set accessor, so it can change after construction.
	/// </summary>
	public LoadingLevel FarmGroupAttachmentLevel { get; set; }

	public FertilizersFilters()
	{
		Page = 1;
		Limit = 50;
		Sort = string.Empty;
	}
}
