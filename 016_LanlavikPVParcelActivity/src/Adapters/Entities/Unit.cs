namespace Lanlavik.PV.ParcelActivity.Adapters.Entities;

/// <summary>
/// Unit domain entity
/// </summary>
public sealed record Unit
{
	/// <summary>
	/// Uid
	/// </summary>
	public required Guid Id { get; init; }
	/// <summary>
	/// Name/Label
	/// </summary>
	public string? Name { get; init; }
	/// <summary>
	/// Abbreviation
	/// </summary>
	public string? Symbol { get; init; }
	/// <summary>
	/// Physical magnitude referenced by unit
	/// </summary>
	public required string UnitFamily { get; init; }
	/// <summary>
	/// Value of the current unit in the reference unit of the same family 
	/// </summary>
	public required decimal ReferenceUnitRatio { get; init; }
	/// <summary>
	/// Value of the reference unit for the current unit. 
	/// Dependence on the reference unit of the same family
	/// </summary>
	public string? ReferenceUnitSymbol { get; init; }
	/// <summary>
	/// Availability of the field
	/// </summary>
	public bool FieldAvailabilty { get; init; }
	/// <summary>
	/// Availability of an input
	/// </summary>
	public bool InputAvailability { get; init; }
	/// <summary>
	/// Availability of a harvest
	/// </summary>
	public bool HarvestAvailability { get; init; }
	/// <summary>
	/// EDI code
	/// </summary>
	public string? EdiCode { get; init; }
	/// <summary>
	/// Dimension of the domain to which the unit is attached
	/// </summary>
	public required int DomainId { get; init; }
}
