/*
 * Describes a paged query about one field for a given user, domain and contract code; only the
 * paging and sort members have defaults, so callers must set all the others.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;

public sealed record GetFieldSpecificationsQuery : IObjectParameter, IHaveContractCode
{
    public required Guid AuthenticatedUserId { get; init; }
    public required int DomainId { get; init; }
    public required Guid FieldId { get; init; }
    public required string ContractCode { get; init; }
    /// <summary>
    /// When left unset, paging starts at page 1 with a limit of 50, and the sort is an empty
    /// string.
    /// </summary>
    public int Page { get; init; } = 1;
    public int Limit { get; init; } = 50;
    public string Sort { get; init; } = string.Empty;
}
