/*
 * Immutable request carrying only the caller's user id, domain id and contract code; unlike
 * GetOperationQuery it names no single operation.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.GetOperations;

public sealed record GetOperationsQuery : IObjectParameter, IHaveContractCode
{
    public required Guid AuthenticatedUserId { get; init; }
    public required int DomainId              { get; init; }
    public required string ContractCode       { get; init; }
}
