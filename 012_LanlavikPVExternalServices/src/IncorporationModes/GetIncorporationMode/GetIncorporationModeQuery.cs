using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationMode;

/// <summary>
/// Query to obtain a single Incorporation Mode
/// </summary>
public sealed record GetIncorporationModeQuery : IQuery<GetIncorporationModeResponse>, IObjectParameter, IHaveContractCode
{
    /// <summary>
    /// UserId
    /// </summary>
    public required Guid UserId { get; init; }

    /// <summary>
    /// DomainId
    /// </summary>
    public required int DomainId { get; init; }

    /// <summary>
    /// Contract Code
    /// </summary>
    public required string ContractCode { get; init; }

    /// <summary>
    /// Incorporation Mode Id
    /// </summary>
    public required Guid IncorporationModeId { get; init; }

}
