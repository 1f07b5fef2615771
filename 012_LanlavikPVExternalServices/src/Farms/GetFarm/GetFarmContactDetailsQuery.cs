/*
 * Immutable request naming one farm by FarmId, with caller, domain and contract code; all four
 * members must be set when it is created.
 */
namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

using Common;
using Strategies;

/// <summary>
/// GetFarmContactDetailsQuery.
/// </summary>
public record GetFarmContactDetailsQuery : IObjectParameter, IHaveContractCode
{
    public required Guid AuthenticatedUserId { get; init; }
    public required int DomainId { get; init; }
    public required string ContractCode { get; init; }

    public required Guid FarmId { get; init; }
}
