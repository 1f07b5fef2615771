using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.GeofoliaConsent;

/// <summary>
/// Request parameters for retrieving farms and fields for document generation (PDF/Excel export).
/// Supports filtering by farms, crops, and field/crop state.
/// </summary>
public class GetFieldsRequestParam
{
    /// <summary>
    /// Identifier of the producer contract whose farms are requested.
    /// </summary>
    public Guid ContractId { get; set; }

    /// <summary>
    /// Identifier of the harvest year used as the reference for dynamic filtering of field and crop states.
    /// </summary>
    public Guid HarvestYearId { get; set; }

    /// <summary>
    /// UI filter controlling which types of states to include.
    /// </summary>
    public CropFilter CropFilter { get; set; }

    /// <summary>
    /// Optional list of farm identifiers to filter the results.
    /// </summary>
    public List<Guid> FarmIds { get; set; } = [];

    /// <summary>
    /// Optional list of crop identifiers to filter fields and crops.
    /// </summary>
    public List<Guid> CropIds { get; set; } = [];
}
