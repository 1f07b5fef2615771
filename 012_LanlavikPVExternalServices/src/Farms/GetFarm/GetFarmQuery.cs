/*
 * Immutable request for one farm by FarmId; being a record, two queries with equal members compare
 * equal.
 */
namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

using Common;
using Strategies;

/// <summary>
/// GetFarmQuery.
/// </summary>
public record GetFarmQuery : IObjectParameter, IHaveContractCode
{
    public required Guid AuthenticatedUserId { get; init; }
    public required int DomainId { get; init; }
    public required string ContractCode { get; init; }

    public required Guid FarmId { get; init; }
}
