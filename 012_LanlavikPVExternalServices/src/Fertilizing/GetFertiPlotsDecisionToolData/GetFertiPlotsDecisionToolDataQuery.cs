using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Fertilizing.GetFertiPlotsDecisionToolData;
/// <summary>
/// Query containing the data for the FertiPlots decision tool.
/// </summary>
public sealed record GetFertiPlotsDecisionToolDataQuery : IObjectParameter, IHaveContractCode
{
    /// <inheritdoc/>
    public required Guid AuthenticatedUserId { get; init; }

    /// <inheritdoc/>
    public required int DomainId { get; init; }

    /// <inheritdoc/>
    public required string ContractCode { get; init; }

    /// <summary>
    /// <inheritdoc cref="FertiPlotsDecisionToolDataFilters.Page"/>
    /// </summary>
    public int Page { get; init; } = 1;

    /// <summary>
    /// <inheritdoc cref="FertiPlotsDecisionToolDataFilters.Limit"/>
    /// </summary>
    public int Limit { get; init; } = 50;

    /// <summary>
    /// <inheritdoc cref="FertiPlotsDecisionToolDataFilters.Sort"/>
    /// </summary>
    public string Sort { get; init; } = string.Empty;
}
