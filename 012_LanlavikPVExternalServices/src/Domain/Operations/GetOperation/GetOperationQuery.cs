/*
 * Immutable request for a single operation, carrying the caller's user id, domain id and contract
 * code, plus the operation's id.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.GetOperation;

public sealed record GetOperationQuery : IObjectParameter, IHaveContractCode
{
    public required Guid AuthenticatedUserId { get; init; }
    public required int DomainId              { get; init; }
    public required string ContractCode       { get; init; }
    
    /// <summary>
    /// Every required property must be set when the record is created.
    /// </summary>
    public required Guid OperationId { get; init; }
}
