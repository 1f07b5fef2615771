/*
 * Plain data record for a supply, with a required name, a unit id, and optional farm group,
 * referential and family fields.
 */
namespace Lanlavik.PV.ParcelActivity.Adapters.Entities;

public sealed class OtherSupply
{
    public Guid Id { get; set; }
    public required string Name { get; set; }
    public Guid? FarmGroupId { get; set; }

    public Guid? ReferentialId { get; set; }

    public string? ReferentialName { get; set; }
    public string? FamilyName { get; set; }

    public Guid UnitId { get; set; }
}
