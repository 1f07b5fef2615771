using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Crops.GetCrop;

/// <summary>
/// I-015-24_R22054 : This main query gets a crop by its Id synchronously.
/// </summary>
public record GetCropQuery : IObjectParameter, IHaveContractCode
{
    /// <summary>
    /// This record is not sealed, so it can be derived from; record equality also compares runtime
    /// types.
    /// </summary>
    public required Guid AuthenticatedUserId { get; init; }
    
    public required int DomainId { get; init; }
    
    public required string ContractCode { get; init; }

    public required Guid CropId { get; init; }
}
