/*
 * Sealed, immutable request for a page of farms, where identity members are required and paging
 * and sorting fall back to defaults.
 */
namespace Lanlavik.PV.ExternalServices.Farms.GetFarms;

using Common;
using Strategies;

/// <summary>
/// GetFarmsQuery.
///</summary>
public sealed record GetFarmsQuery : IObjectParameter, IHaveContractCode
{
    public required Guid AuthenticatedUserId { get; init; }
    public required int DomainId { get; init; }
    public required string ContractCode { get; init; }

    /// <summary>
    /// When not set, Page is 1 and Limit is 50; nothing here checks their range.
    /// </summary>
    public int Page { get; init; } = 1;
    public int Limit { get; init; } = 50;
    public string Sort { get; init; } = string.Empty;
}
