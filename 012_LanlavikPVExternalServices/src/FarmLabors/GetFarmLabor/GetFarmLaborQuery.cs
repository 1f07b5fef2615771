/*
 * Describes a request for one farm labor record by Id, scoped to a user, domain and contract code,
 * whose handler answers with a GetFarmLaborResponse.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabor;

public sealed record GetFarmLaborQuery : IQuery<GetFarmLaborResponse>, IObjectParameter, IHaveContractCode
{
    public required Guid UserId { get; init; }
    public required int DomainId { get; init; }
    public required Guid Id { get; init; }
    public required string ContractCode { get; init; }
}
