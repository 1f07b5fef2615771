/*
 * Immutable query record that asks for one incorporation delay and is answered with
 * GetIncorporationDelayResponse; the compiler rejects any initializer that leaves out one of its
 * four required values.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelay;

public sealed record GetIncorporationDelayQuery : IQuery<GetIncorporationDelayResponse>, IObjectParameter, IHaveContractCode
{
    public required Guid UserId { get; init; }

    public required int DomainId { get; init; }

    public required string ContractCode { get; init; }

    /// <summary>
    /// Selects the single delay to return.
    /// </summary>
    public required Guid IncorporationDelayId { get; init; }
}
