/*
 * Immutable record carrying one crop's data as returned by the get-crop query; members marked
 * required must be set in the object initializer, while the others default to null, or to false
 * for IsPerennial.
 */
using System.Text.Json.Serialization;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Crops;

/// <summary>
/// I-015-24-R22054 : Generic response used by a main query to get a crop by its Id synchronously.
/// </summary>
public sealed record GetCropResponse
{
    public required Guid Id { get; init; }
    
    public required string Name { get; init; }
    
    public bool IsPerennial { get; init; }
    
    public required Guid AspectId { get; init; }

    public required int BotanicalSpeciesId { get; init; }
    
    public string? BotanicalSpeciesCode { get; init; }
    
    public decimal? ObjectiveYield { get; init; }

    public Guid? ObjectiveYieldUnitId { get; init; }

    /// <summary>
    /// Dates are held as strings, so no date format is checked here.
    /// </summary>
    public string? EstimatedSowingDate { get; init; }

    public string? EstimatedHarvestOrDestructionDate { get; init; }
    
    public int? ResiduesDestructionId { get; init; }

    /// <summary>
    /// Nullable like the objective yield, so a missing amount stays distinct from zero.
    /// </summary>
    public decimal? ResiduesDestructionYield { get; init; }

    public Guid? ResiduesDestructionYieldUnitId { get; init; }
    
    public int? RegrowthId { get; init; }

    public string? EdiCropCode { get; init; }

    public int? CropDestinationId { get; init; }

    public int? DestructionModeId { get; init; }
}
