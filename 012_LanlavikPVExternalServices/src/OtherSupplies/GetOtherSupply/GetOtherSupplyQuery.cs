/*
 * Carries the inputs for fetching one other supply: caller's user id, domain, contract code and
 * supply id, all required when created.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using System;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupply;

public record GetOtherSupplyQuery : IObjectParameter, IHaveContractCode
{
    public required Guid AuthenticatedUserId { get; init; }
    public required int DomainId { get; init; }
    public required string ContractCode { get; init; }
    public required Guid OtherSupplyId { get; init; }
}
