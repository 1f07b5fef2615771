using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Crops.GetCrops;

/// <summary>
/// I-015-24-R22054 : This main query gets a list of crops according to the provided filters synchronously.
/// </summary>
public sealed record GetCropsQuery : IObjectParameter, IHaveContractCode
{
    public required Guid AuthenticatedUserId { get; set; }
    public required int DomainId { get; init; }
    public required string ContractCode { get; init; }
    
    /// <summary>
    /// Omitted paging means page 1 with 50 items; Sort defaults to an empty string, never null.
    /// </summary>
    public int Page { get; init; } = 1;
    public int Limit { get; init; } = 50;
    public string Sort { get; init; } = string.Empty;
}
