namespace Lanlavik.PV.ParcelActivity.Fields.Requests;

/// <summary>
/// Members marked required must be set in the object initializer or the code will not compile.
/// Nullable members default to null.
/// </summary>
public sealed record GetFieldFiltersResponse
{
    public required Guid Id { get; init; }

    public required Guid FarmId { get; init; }

    public required Guid HarvestYearId { get; init; }

    public required string Name { get; init; }

    /// <summary>
    /// 0=FieldKind.MainField, 1=FieldKind.OtherField, 2=FieldKind.Paddock.
    /// </summary>
    public required int Kind { get; init; }

    public string? FieldCode { get; init; }

    public Guid? PreviousFieldId { get; init; }

    /// <summary>
    /// Id in vitiprev. In this api, main field is a general field (not a grouped field).
    /// </summary>
    public required Guid MainFieldId { get; init; }

    public required decimal Surface { get; init; }

    /// <summary>
    /// MapSurface may be null, while Surface is always required.
    /// </summary>
    public double? MapSurface { get; init; }

    public required Guid CityId { get; init; }

    public string? ExternalCode { get; init; }
    public Guid? CropId { get; init; }

    public Guid? VarietyId { get; init; }

    /// <summary>
    /// May be null when objective yield is filled by default (from variety).
    /// </summary>
    public decimal? RealizedYield { get; init; }

    /// <summary>
    /// May be null when objective yield is filled by default (from variety).
    /// </summary>
    public decimal? ObjectiveYield { get; init; }

    /// <summary>
    /// Unit of yield (realized yield and objective yield).
    /// </summary>
    public required Guid YieldUnitId { get; init; }

    public DateTime? SowingDate { get; init; }

    public DateTime? HarvestDate { get; init; }

    public GeometryWkt? CenterPoint { get; init; }

    public GeometryWkt? Polygon { get; init; }

    public Guid? SoilKindId { get; init; }

    /// <summary>
    /// FarmName, CropName, IrrigationKindId and ResidueDestructionId have setters, so they can be
    /// filled in after the record is built. The other members are init-only.
    /// </summary>
    public string? FarmName { get; set; }

    public string? CropName { get; set; }

    public int? IrrigationKindId { get; set; }

    public int? ResidueDestructionId { get; set; }

    public int? TillageKindId { get; init; }

    public int? OrganicStatusId { get; init; }
}
