/*
 * A flat, init-only read model of one entry in a field page: identity and farm keys, crop and
 * yield data, dates, optional geometries and referential ids. Being a sealed record, it compares
 * by value over all its properties and is copied with `with` expressions rather than changed in
 * place.
 */
namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

/// <summary>
/// A field with its geometries, as returned by the field filters (sorting names are its member names).
/// </summary>
public sealed record FieldWithGeometries
{
    public Guid Id { get; init; }
    public Guid FarmId { get; init; }
    public Guid HarvestYearId { get; init; }
    public string? Name { get; init; }
    public int Kind { get; init; }
    public string? FieldCode { get; init; }
    public Guid? PreviousFieldId { get; init; }
    public Guid MainFieldId { get; init; }
    public decimal Surface { get; init; }
    public Guid? CropId { get; init; }
    public string? ExternalCode { get; init; }
    public Guid CityId { get; init; }
    public Guid? VarietyId { get; init; }
    public decimal? RealizedYield { get; init; }
    public decimal? ObjectiveYield { get; init; }
    public Guid YieldUnitId { get; init; }
    public DateTime? SowingDate { get; init; }
    public DateTime? HarvestDate { get; init; }
    /// <summary>
    /// Nullable. FieldService.GetFieldsWithFiltersAsync loads geometries only for projections other
    /// than Light and Minimal, and only for non-empty pages.
    /// </summary>
    public FieldGeometry? Geometries { get; init; }
    public Guid? SoilKindId { get; init; }
    public string? FarmName { get; init; }
    public string? CropName { get; init; }
    public int? TillageKindId { get; init; }
    public int? OrganicStatusId { get; init; }
    public int? IrrigationKindId { get; init; }
    public int? ResidueDestructionId { get; init; }
}
