/*
 * Declares the read strategy for a single operation. Callers must pass a query to Initialize
 * before reading ContractId or ActionToRealize, since those values come from that query.
 */
using Lanlavik.PV.ExternalServices.Domain.Operations.GetOperation;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.Abstractions;

public interface IGetOperationStrategy : IStrategy<GetOperationResponse>
{
    public static Concept Concept
        => Concept.Operation;

    Guid ContractId { get; }

    ActionStrategy ActionToRealize { get; }

    void Initialize(GetOperationQuery query);
}
