/*
 * Immutable record describing one field returned by a filtered field query; Id, FarmId,
 * HarvestYearId, Name and Kind must be set in the object initializer, and every other property may
 * be left at its default.
 */
using System;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities;

/// <summary>
/// Réponse de récupération de champs filtré
/// </summary>
/// <param name="Id">L'Id de la Parcelle</param>
public sealed record GetFieldFiltersResponse
{
    public required Guid Id { get; init; }

    public required Guid FarmId { get; init; }
    public required Guid HarvestYearId { get; init; }

    public required string Name { get; init; }

    public required int Kind { get; init; }

    public string? FieldCode { get; init; }

    public Guid? PreviousFieldId { get; init; }

    /// <summary>
    /// Non-nullable, so an unset MainFieldId stays Guid.Empty rather than null.
    /// </summary>
    public Guid MainFieldId { get; init; }

    public decimal Surface { get; init; }

    public double? MapSurface { get; init; }

    public Guid CityId { get; init; }

    public string? ExternalCode { get; init; }

    public Guid? CropId { get; init; }

    public Guid? VarietyId { get; init; }

    public decimal? RealizedYield { get; init; }

    public decimal? ObjectiveYield { get; init; }

    public Guid YieldUnitId { get; init; }

    public DateTime? SowingDate { get; init; }

    public DateTime? HarvestDate { get; init; }

    public GeometryWkt? CenterPoint { get; init; }

    public GeometryWkt? Polygon { get; init; }

    public Guid? SoilKindId { get; init; }

    /// <summary>
    /// Unlike the init-only properties, this one and ResidueDestructionId have a public setter and
    /// can be changed after the record is created.
    /// </summary>
    public int? IrrigationKindId { get; set; }

    public int? ResidueDestructionId { get; set; }

    public int? TillageKindId { get; init; }

    public int? OrganicStatusId { get; init; }
}
