/*
 * Immutable record of farm labor spent on one field, with an optional duration.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

public sealed record ActivityFarmLabor
{
    public required Guid FarmLaborId { get; init; }
    public required Guid FieldId { get; init; }
    public decimal? Duration { get; init; }
}
