namespace Lanlavik.PV.ExternalServices.SeedPlants;

/// <summary>
/// Represents a seedplant
/// </summary>
public sealed record GetSeedPlantResponse
{
    /// <summary>
    /// Guid
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// The name
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Farm group reference ID
    /// </summary>
    public Guid? FarmGroupId { get; init; }

    /// <summary>
    /// Supply code 
    /// </summary>
    public string? SupplyCode { get; init; }

    /// <summary>
    /// Referential Variety Id
    /// </summary>
    public Guid? ReferentialVarietyId { get; set; }

    /// <summary>
    /// Referential Variety name
    /// </summary>
    public string? ReferentialVarietyName { get; set; }

    /// <summary>
    /// Seedplant family name
    /// </summary>
    public required string FamilyName { get; init; }

    /// <summary>
    /// Seedplant unit reference
    /// </summary>
    public required Guid UnitId { get; init; }

    /// <summary>
    /// Variety reference
    /// </summary>
    public required Guid VarietyId { get; init; }

    /// <summary>
    /// Defines whether seed plant should be visible to users.
    /// </summary>
    public bool IsVisible { get; init; }
}
