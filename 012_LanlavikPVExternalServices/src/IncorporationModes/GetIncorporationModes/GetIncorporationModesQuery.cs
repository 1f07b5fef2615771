/*
 * Immutable query record answered with a read-only list of GetIncorporationModeResponse; UserId,
 * DomainId and ContractCode are all required, and unlike the delay query it names no single item.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationModes;
public sealed record GetIncorporationModesQuery : IQuery<IReadOnlyList<GetIncorporationModeResponse>>, IObjectParameter, IHaveContractCode
{
    public required Guid UserId { get; init; }

    public required int DomainId { get; init; }

    public required string ContractCode { get; init; }
}
