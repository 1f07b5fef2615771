/*
 * A fertilizer as returned to callers. Id and Name must be set at initialization, while the farm
 * group and referential links are nullable and may be absent.
 */
namespace Lanlavik.PV.ExternalServices.Domain.Fertilizers;

public sealed record GetFertilizerResponse
{
	public required Guid Id { get; init; }

	public required string Name { get; init; }

	public Guid? FarmGroupId { get; init; }

	public string SupplyCode { get; init; }

	public Guid? ReferentialId { get; init; }
	public string ReferentialName { get; init; }
	public string FamilyName { get; init; }
	public Guid UnitId { get; init; }
	public int FertilizerKind { get; init; }
	public bool IsVisible { get; init; }
}
