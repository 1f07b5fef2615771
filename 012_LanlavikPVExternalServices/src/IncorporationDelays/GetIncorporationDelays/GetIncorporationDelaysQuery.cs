/*
 * Immutable query asking for incorporation delays, typed to return a read-only list of
 * GetIncorporationDelayResponse. The compiler rejects creating it without setting every property.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelays;

public sealed record GetIncorporationDelaysQuery
    : IQuery<IReadOnlyList<GetIncorporationDelayResponse>>, IObjectParameter, IHaveContractCode
{
    public required Guid   UserId       { get; init; }
    public required int    DomainId     { get; init; }
    public required string ContractCode { get; init; }
}
