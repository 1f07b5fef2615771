namespace Lanlavik.PV.ParcelActivity.Adapters.Entities;

/// <summary>
/// Seed/plant entity
/// </summary>
public sealed record SeedPlant
{
	/// <summary>
	/// Uid
	/// </summary>
	public required Guid Id { get; init; }
	/// <summary>
	/// Name/Label
	/// </summary>
	public required string Name { get; init; }
	/// <summary>
	/// FarmGroupId
	/// </summary>
	public Guid? FarmGroupId { get; init; }
	/// <summary>
	/// Supply code of the referential product
	/// </summary>
	public string? SupplyCode { get; init; }
	/// <summary>
	/// Uid of the referential item
	/// </summary>
	public Guid? ReferentialId { get; init; }
	/// <summary>
	/// Label of the referential item
	/// </summary>
	public string? ReferentialName { get; init; }
	/// <summary>
	/// Label of the family
	/// </summary>
	public required string FamilyName { get; init; }
	/// <summary>
	/// Uid of the seed/plant unit
	/// </summary>
	public required Guid UnitId { get; init; }
	/// <summary>
	/// Uid of the variety
	/// </summary>
	public required Guid VarietyId { get; init; }
}
