/*
 * Declares the read strategy for a list of operations, built on IGetStrategy. Initialize must
 * receive a query before ContractId, which comes from that query's contract code, is read.
 */
using Lanlavik.PV.ExternalServices.Domain.Operations.GetOperation;
using Lanlavik.PV.ExternalServices.Domain.Operations.GetOperations;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.Abstractions;

public interface IGetOperationsStrategy : IGetStrategy<List<GetOperationResponse>>
{
    public static Concept Concept
        => Concept.Operation;

    Guid ContractId { get; }

    ActionStrategy ActionToRealize { get; }

    void Initialize(GetOperationsQuery query);
}
